/*
 * Maintains the attribute values stored for work places in prac_mist_atrib, with optional long
 * text in prac_mist_atrblob. Insert, Update and Delete validate input against prac_mist and
 * atributy and reject overlapping validity periods. They report problems by appending text to the
 * caller's ref Message and returning 0. A row with a NULL value stands for a value taken from the
 * ancestor place. PridatDedeneAtributy and ZdeditAtributPotomkum create such placeholder rows down
 * the prac_mist.id_predka hierarchy, and Insert calls the second after every successful insert.
 * Changes are logged to archiv_pis when Zakaznik.IsCurrent("PLEAS") is true, and most of them also
 * through DBArch.Insert.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Security;

namespace AlriDor.PracovniMista
{
    /// <summary>
    /// DataObject marks the class for design-time data source binding in System.ComponentModel. All
    /// members are static, so no state is held between calls apart from what the database stores.
    /// </summary>
    [DataObject]
    public class AtributyPM
    {
        /// <summary>
        /// Adds one attribute row for a work place and returns its new id, or 0 after appending the
        /// reason to Message. Checks run in order: value length, date order, place existence,
        /// attribute existence, then either the inherit-from-ancestor checks or the overlap checks.
        /// Only then does it delete any placeholder, write the audit record, insert the row, save
        /// the blob and propagate the attribute to descendant places.
        /// </summary>
        public static int Insert(int p_pracmist, int p_atribut, string p_hodnota, DateTime? p_od, DateTime? p_do,
            short p_zpredka, short p_pripojit, string p_blobtext, ref string Message)
        {
            try
            {
                // InputChecker.Text may throw for input over 50 characters. The exception text is
                // appended to Message and the method returns 0 before any database access.
                p_hodnota = InputChecker.Text(p_hodnota, 50, "Hodnota");
            }
            catch (Exception ex)
            {
                Message = Message + ex.Message;
                return 0;
            }

            // Only a reversed range is rejected; equal dates pass. The check is skipped when
            // either date is missing, because a missing date means an open end.
            if (p_od.HasValue && p_do.HasValue)
                if (p_od > p_do)
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Platnost od musí být menší než Platnost do%]");
                    return 0;
                }
            if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist WHERE id_pracmist = " + p_pracmist) == 0)
            {
                Message = Message + ReadGlobalResource.ZmenaTextu(
                        "[%Hodnoty nelze uložit. Pracovní místo id: {0} neexistuje%]", p_pracmist);
                return 0;
            }

            int id_predka = 0;
            string propoj = null;
            // Declared outside the try so the finally block can close and dispose the reader,
            // including on the early return for an unknown attribute.
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(
                    "SELECT cis_atributu, propojeno_s, propojovaci FROM atributy WHERE cis_atributu = " + p_atribut);
                if (!dr.Read())
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Vlastnost č.{0} neexistuje%]", p_atribut);
                    return 0;
                }

                GetNullOrData.GetInt32(dr, 0);
                // propojeno_s is kept as id_predka; any nonzero value disables both overlap checks
                // further down. propojovaci is kept in propoj, and the value "a" skips those
                // checks entirely.
                id_predka = (int)GetNullOrData.GetInt32(dr, 1);
                propoj = GetNullOrData.GetString(dr, 2, true);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }

            // p_zpredka == 1 asks for a placeholder that takes its value from the ancestor. Value,
            // dates and pripojit are cleared so the inserted row has a NULL hodnota.
            if (p_zpredka == 1)
            {
                p_pripojit = 0;
                p_hodnota = null;
                p_od = null;
                p_do = null;
                // A placeholder is refused when the place already has any row for this attribute,
                // so at most one inherited row exists per place and attribute.
                if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " +
                                                p_pracmist + " and cis_atributu = " + p_atribut) != 0)
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Zadaná vlastnost je již vyplněna, proto nelze vzít hodnoty předka%]");
                    return 0;
                }
                if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist WHERE id_pracmist = " + p_pracmist) ==
                    0)
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Předek neexistuje, proto nelze vzít hodnoty předka%]");
                    return 0;
                }
            }
            else
            {
                // A value made only of spaces is stored as a single space, so it stays distinct
                // from NULL, which means inherited. For example, "  " becomes " " and " abc "
                // becomes "abc".
                p_hodnota = (p_hodnota == null ? null : (p_hodnota.Trim() == "" ? " " : p_hodnota.Trim()));
                p_zpredka = 0;

                // opakovani chooses the overlap rule. With 1, only rows holding the same value
                // conflict; with any other value, any row of this attribute conflicts.
                int opakovani =
                    (int)SqlPrikaz.ExecuteScalarInt32("SELECT opakovani FROM atributy WHERE cis_atributu = " + p_atribut);
                // Missing dates are replaced by 1950-01-01 and 2050-12-31 so the overlap query can
                // compare them. The database dates are not changed by this; p_od and p_do are
                // still inserted as given.
                DateTime dtpom = (p_od == null ? new DateTime(1950, 1, 1) : (DateTime)p_od);
                DateTime dtpom2 = (p_do == null ? new DateTime(2050, 12, 31) : (DateTime)p_do);
                if (propoj != "a")
                {
                    if (opakovani == 1)
                    {
                        // Two periods overlap when the existing start is not after the new end and
                        // the existing end is not before the new start, with NULL treated as open.
                        // Example: an existing row runs 2020-01-01 to 2020-12-31 and the new row
                        // starts 2020-06-01 with no end (2050-12-31). Then 2020-01-01 <=
                        // 2050-12-31 and 2020-12-31 >= 2020-06-01, so the insert is rejected.
                        if (
                            SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE hodnota " +
                                                         (p_hodnota == null ? "IS NULL" : "= '" + Escapuj(p_hodnota) + "'") +
                                                         " AND id_pracmist = " + p_pracmist +
                                                         " AND cis_atributu = " + p_atribut +
                                                         " AND (( platnost_od <= " +
                                                         SqlPrikaz.DateTimeToString(dtpom2) +
                                                         " OR platnost_od IS NULL) AND (platnost_do >= " +
                                                         SqlPrikaz.DateTimeToString(dtpom) +
                                                         " OR platnost_do IS NULL ))") != 0 && id_predka == 0)
                        {
                            Message = Message + ReadGlobalResource.ZmenaTextu(
                                    "[%Hodnoty nelze uložit. Zadaná vlastnost a hodnota je pro dané datum již vyplněna%]");
                            return 0;
                        }
                    }
                    else
                    {
                        // Same overlap test without the value condition, so any existing period of
                        // this attribute on the place blocks the insert.
                        if (
                            SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " +
                                                         p_pracmist + " AND cis_atributu = " + p_atribut +
                                                         " AND (( platnost_od <= " +
                                                         SqlPrikaz.DateTimeToString(dtpom2) +
                                                         " OR platnost_od IS NULL) AND (platnost_do >= " +
                                                         SqlPrikaz.DateTimeToString(dtpom) +
                                                         " OR platnost_do IS NULL ))") != 0 && id_predka == 0)
                        {
                            Message = Message + ReadGlobalResource.ZmenaTextu(
                                    "[%Hodnoty nelze uložit. Zadaná vlastnost je pro dané datum již vyplněna%]");
                            return 0;
                        }
                    }
                }
                // Any pripojit other than 1 is stored as 0.
                p_pripojit = (short)(p_pripojit == 1 ? 1 : 0);
            }
            // A real value replaces the inherited placeholder. The row of this place and attribute
            // whose hodnota is NULL is looked up and removed before the new row goes in.
            if (p_hodnota != null)
            {
                int idx =
                    (int)SqlPrikaz.ExecuteScalarInt32("SELECT id FROM prac_mist_atrib WHERE id_pracmist = " + p_pracmist +
                                                 " AND cis_atributu = " + p_atribut + " and hodnota IS NULL");
                if (idx > 0)
                {
                    bool lb_error = false;
                    Exception e = null;
                    try
                    {
                        // The blob row is deleted before its parent row. If that delete throws,
                        // the parent delete is skipped and the error, with its stack trace, goes
                        // to Message.
                        SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist_atrblob WHERE id = " + idx);
                    }
                    catch (Exception ex)
                    {
                        lb_error = true;
                        e = ex;
                    }
                    if (!lb_error)
                    {
                        try
                        {
                            SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist_atrib WHERE id = " + idx);
                        }
                        catch (Exception ex)
                        {
                            lb_error = true;
                            e = ex;
                        }
                    }
                    if (lb_error)
                    {
                        Message = Message + ReadGlobalResource.ZmenaTextu(
                                "[%Pozor: hodnoty nebyly uloženy. Při mazání hodnoty předka vznikla chyba:%]") + " " +
                            e.Message + ", " + e.StackTrace;
                        return 0;
                    }
                }
            }
            // The archiv_pis record is written before the insert itself. It therefore stays in the
            // table even when the insert below fails.
            if (Zakaznik.IsCurrent("PLEAS"))
            {
                string ls_klic = "id_pracmist=" + p_pracmist + ", cis_atributu=" + p_atribut;
                SqlPrikaz.ExecuteNonQuery("INSERT INTO archiv_pis (uzivatel, tabulka, vyznam, klic, nove, datum, cas) " +
                                          "VALUES ('" + Escapuj(Globals.User) + "', 'prac_mist_atrib', 'Nový záznam', '" +
                                          ls_klic + "', '" + Escapuj(p_hodnota) + "', " +
                                          SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" +
                                          DateTime.Now.ToLongTimeString() + "')");
            }
            int ldr_id;
            try
            {
                // InsertWithSerial fills the {0} placeholder with the next id of
                // prac_mist_atrib.id and returns that id. The dates go through DateTimeToString,
                // which is also given the null values.
                ldr_id = SqlPrikaz.InsertWithSerial(
                    "INSERT INTO prac_mist_atrib " +
                    "( id_pracmist, cis_atributu, hodnota, platnost_od, platnost_do, pripojit, id ) " +
                    "VALUES ( " +
                    p_pracmist + ", " +
                    p_atribut + ", " +
                    (p_hodnota == null ? "NULL" : "'" + Escapuj(p_hodnota) + "'") + ", " +
                    SqlPrikaz.DateTimeToString(p_od) + ", " +
                    SqlPrikaz.DateTimeToString(p_do) + ", " +
                    p_pripojit + ", " +
                    " {0} )", "prac_mist_atrib", "id");
            }
            catch (Exception e)
            {
                // Insert errors are reported without a stack trace, unlike the delete errors
                // above. The method returns 0, so the blob and the propagation are skipped.
                Message = Message +
                          ReadGlobalResource.ZmenaTextu(
                              "[%Pozor: hodnoty nebyly uloženy. Při ukládání vznikla chyba:%]") +
                          " " + e.Message;
                return 0;
            }
            // The blob is written only after the row exists, because it is keyed by the new row
            // id. ZdeditAtributPotomkum then gives descendant places a placeholder for this
            // attribute.
            SaveTextToAtrBlob(ldr_id, p_blobtext);
            ZdeditAtributPotomkum(p_pracmist, p_atribut);
            return ldr_id;
        }

        /// <summary>
        /// Plain insert with a real value: no inheritance, pripojit 0 and no blob text.
        /// </summary>
        public static int Insert(int p_pracmist, int p_atribut, string p_hodnota, DateTime? p_od, DateTime? p_do,
            ref string Message)
        {
            return Insert(p_pracmist, p_atribut, p_hodnota, p_od, p_do, 0, 0, null, ref Message);
        }

        /// <summary>
        /// Changes one attribute row, or turns the place's rows of this attribute back into an
        /// inherited placeholder when the new value is null. It returns the number of rows the main
        /// UPDATE changed, or 0 after appending the reason to Message.
        /// </summary>
        public static int Update(int al_pracmist, int al_atribut, int al_id, string as_nov_hodnota,
            DateTime? ad_nov_datod, DateTime? ad_nov_datdo, short ai_nov_pripojit, string ai_nov_blobtext,
            ref string Message)
        {
            try
            {
                as_nov_hodnota = InputChecker.Text(as_nov_hodnota, 50, "Hodnota");
            }
            catch (Exception ex)
            {
                Message = Message + ex.Message;
                return 0;
            }

            // Unlike Insert, a value of only spaces is trimmed to an empty string rather than a
            // single space. Only a null value takes the revert-to-inherited branch.
            as_nov_hodnota = as_nov_hodnota == null ? null : as_nov_hodnota.Trim();
            if (ad_nov_datod != null && ad_nov_datdo != null)
                if (ad_nov_datod > ad_nov_datdo)
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Platnost od musí být menší než Platnost do%]");
                    return 0;
                }
            if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist WHERE id_pracmist = " + al_pracmist) == 0)
            {
                Message = Message + ReadGlobalResource.ZmenaTextu(
                        "[%Hodnoty nelze uložit. Pracovní místo id: {0} neexistuje%]", al_pracmist);
                return 0;
            }
            IDataReader dr;
            string propoj;
            short opakovani;
            int id_predka;
            DateTime? platnost_od, platnost_do;
            short? stary_pripojit;
            bool lb_pom;
            DateTime pom_dat_od, pom_dat_do;
            string atr_stare;

            // propoj defaults to "" here, so a NULL propojovaci never equals "a".
            dr = SqlPrikaz.ExecuteReader(
                "SELECT cis_atributu, propojeno_s, propojovaci FROM atributy WHERE cis_atributu = " + al_atribut);
            if (dr.Read())
            {
                GetNullOrData.GetInt32(dr, 0);
                id_predka = (int)GetNullOrData.GetInt32(dr, 1);
                propoj = GetNullOrData.GetString(dr, 2, "", true);
            }
            else
            {
                Message = Message + ReadGlobalResource.ZmenaTextu(
                        "[%Hodnoty nelze uložit. Vlastnost č.{0} neexistuje%]", al_atribut);
                return 0;
            }
            dr.Close();
            dr.Dispose();

            // A null new value means the place should take this attribute from its ancestor.
            if (as_nov_hodnota == null)
            {
                // The place's id_predka is read. A result of 0 is reported with the same message
                // as a missing place.
                if (SqlPrikaz.ExecuteScalarInt32("SELECT id_predka FROM prac_mist WHERE id_pracmist = " + al_pracmist) ==
                    0)
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Pracovní místo id: {0} neexistuje%]", al_pracmist);
                    return 0;
                }

                // The revert is refused unless the place has exactly one row for this attribute.
                if (
                    SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " +
                                                 al_pracmist + " AND cis_atributu = " + al_atribut) != 1)
                {
                    Message = Message + ReadGlobalResource.ZmenaTextu(
                            "[%Hodnoty nelze uložit. Zadaná vlastnost vyplněna více než jednou, proto nelze vzít hodnoty předka%]");
                    return 0;
                }

                // The old value is read by al_id only to decide whether an audit record is needed.
                // A row that is already NULL is not logged again.
                atr_stare = SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM prac_mist_atrib WHERE id = " + al_id,
                    (String)null, true);
                if (atr_stare != null)
                {
                    lb_pom = true;
                    if (Zakaznik.IsCurrent("PLEAS"))
                    {
                        string ls_klic = "id_pracmist=" + al_pracmist + ", cis_atributu=" + al_atribut;
                        SqlPrikaz.ExecuteNonQuery(
                            "INSERT INTO archiv_pis (uzivatel, tabulka, vyznam, klic, stare, nove, datum, cas) " +
                            "VALUES ('" + Escapuj(Globals.User) + "', 'prac_mist_atrib', 'hodnota', '" + ls_klic + "', '" +
                            Escapuj(atr_stare) + "', '*hodnota převzatá z předka*', " +
                            SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" +
                            DateTime.Now.ToLongTimeString() + "')");
                    }
                }
                else
                {
                    lb_pom = false;
                }
                int li_pocetzapisu = 0;
                try
                {
                    // All rows of this place and attribute are blanked together; the earlier check
                    // means there is exactly one. Its changed-row count becomes the return value.
                    li_pocetzapisu = SqlPrikaz.ExecuteNonQuery(
                        "UPDATE prac_mist_atrib SET " +
                        "hodnota = NULL, " +
                        "platnost_od = NULL, " +
                        "platnost_do = NULL, " +
                        "pripojit = 0 " +
                        "WHERE id_pracmist = " + al_pracmist + " AND cis_atributu = " + al_atribut
                        , false);
                }
                catch (Exception e)
                {
                    Message = Message +
                              ReadGlobalResource.ZmenaTextu(
                                  "[%Pozor: hodnoty nebyly uloženy. Při ukládání vznikla chyba:%]") + " " +
                              e.Message + ", " + e.StackTrace;
                    return 0;
                }
                // DBArch gets the old value with a marker text as the new value. The key names the
                // exact row by place, attribute and id.
                if (lb_pom)
                {
                    string ls_klic = "id_pracmist=" + al_pracmist + " and cis_atributu=" + al_atribut + " and id=" +
                                     al_id;
                    DBArch.Insert("prac_mist_atrib", "hodnota", atr_stare, "*hodnota převzatá z předka*", ls_klic,
                        "AtributyPM.cs/UpdateM");
                }
                return li_pocetzapisu;
            }
            else
            {
                // Real new value: overlap checks, row lookup, audit, update, blob and pripojit
                // follow in that order.
                opakovani = (short)SqlPrikaz.ExecuteScalarInt16(
                    "SELECT opakovani FROM atributy WHERE atributy.cis_atributu = " + al_atribut);
                // The same open-end sentinels as in Insert are used, and only for the overlap
                // queries.
                pom_dat_od = (ad_nov_datod == null ? new DateTime(1950, 1, 1) : (DateTime)ad_nov_datod);
                pom_dat_do = (ad_nov_datdo == null ? new DateTime(2050, 12, 31) : (DateTime)ad_nov_datdo);
                if (propoj != "a")
                {
                    if (opakovani == 1)
                    {
                        // The row being edited (id <> al_id) and placeholder rows (hodnota IS
                        // NULL) are excluded. Otherwise a row would conflict with its own old
                        // period, or with an inherited placeholder.
                        if (
                            SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE hodnota = " +
                                                         SqlPrikaz.ValueToString(as_nov_hodnota) +
                                                         " AND id_pracmist = " + al_pracmist +
                                                         " AND cis_atributu = " + al_atribut + " AND id <> " + al_id +
                                                         " AND NOT hodnota IS NULL" +
                                                         " AND  (( platnost_od <= " +
                                                         SqlPrikaz.DateTimeToString(pom_dat_do) +
                                                         " OR platnost_od IS NULL) AND (platnost_do >= " +
                                                         SqlPrikaz.DateTimeToString(pom_dat_od) +
                                                         " OR platnost_do IS NULL ))") != 0 && id_predka == 0)
                        {
                            Message = Message + ReadGlobalResource.ZmenaTextu(
                                    "[%Hodnoty nelze uložit. Zadaná vlastnost a hodnota je pro dané datum již vyplněna%]");
                            return 0;
                        }
                    }
                    else
                    {
                        if (
                            SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " +
                                                         al_pracmist + " AND cis_atributu = " + al_atribut +
                                                         " AND id <> " + al_id + " AND NOT hodnota IS NULL" +
                                                         " AND (( platnost_od <= " +
                                                         SqlPrikaz.DateTimeToString(pom_dat_do) +
                                                         " OR platnost_od IS NULL) AND (platnost_do >= " +
                                                         SqlPrikaz.DateTimeToString(pom_dat_od) +
                                                         " OR platnost_do IS NULL ))") != 0 && id_predka == 0)
                        {
                            Message = Message + ReadGlobalResource.ZmenaTextu(
                                    "[%Hodnoty nelze uložit. Zadaná vlastnost je pro dané datum již vyplněna%]");
                            return 0;
                        }
                    }
                }
                // al_id of 0 means the caller did not know the row id. The id of the place's row
                // for this attribute is used instead, and the update fails if none is found.
                if (al_id == 0)
                {
                    al_id = (int)SqlPrikaz.ExecuteScalarInt32("SELECT id FROM prac_mist_atrib WHERE id_pracmist = " +
                                                         al_pracmist + " AND cis_atributu = " + al_atribut);
                    if (al_id == 0)
                    {
                        Message = Message +
                                  ReadGlobalResource.ZmenaTextu(
                                      "[%Hodnoty nelze uložit. Nebyl nalezen záznam, který se má změnit%]");
                        return 0;
                    }
                }
                // Old value, dates and pripojit are read so that only changed fields are logged.
                dr = SqlPrikaz.ExecuteReader("SELECT hodnota, platnost_od, platnost_do, pripojit " +
                                             "FROM prac_mist_atrib WHERE id = " + al_id);
                if (dr.Read())
                {
                    atr_stare = GetNullOrData.GetString(dr, 0, (string)null, true);
                    stary_pripojit = GetNullOrData.GetInt16(dr, 3);
                    // If either date cannot be read, both old dates are treated as NULL.
                    try
                    {
                        platnost_od = GetNullOrData.GetDateTime(dr, 1);
                        platnost_do = GetNullOrData.GetDateTime(dr, 2);
                    }
                    catch
                    {
                        platnost_od = null;
                        platnost_do = null;
                    }
                }
                else
                {
                    Message = Message +
                              ReadGlobalResource.ZmenaTextu(
                                  "[%Hodnoty nelze uložit. Nebyl nalezen záznam, který se má změnit%]");
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
                dr.Close();
                dr.Dispose();

                // A NULL old value is logged as the inherited marker text. The two dates and
                // pripojit are then logged one by one, and only when they differ from the new
                // values.
                if (Zakaznik.IsCurrent("PLEAS"))
                {
                    string ls_klic = "id_pracmist=" + al_pracmist + ", cis_atributu=" + al_atribut;
                    atr_stare = (atr_stare == null ? "*hodnota převzatá z předka*" : atr_stare);
                    if (atr_stare != as_nov_hodnota)
                    {
                        SqlPrikaz.ExecuteNonQuery(
                            "INSERT INTO archiv_pis(uzivatel, tabulka, vyznam, klic, stare, nove, datum, cas) " +
                            "VALUES ('" + Escapuj(Globals.User) + "', 'prac_mist_atrib', 'hodnota', '" + ls_klic + "', '" +
                            Escapuj(atr_stare) + "', '" + Escapuj(as_nov_hodnota) + "', " +
                            SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" +
                            DateTime.Now.ToLongTimeString() + "')");
                    }
                    if (platnost_od != ad_nov_datod)
                    {
                        if (platnost_od != null || ad_nov_datod != null)
                        {
                            atr_stare = platnost_od.ToString();
                            string atr_nov = ad_nov_datod.ToString();
                            SqlPrikaz.ExecuteNonQuery(
                                "INSERT INTO archiv_pis(uzivatel, tabulka, vyznam, klic, stare, nove, datum, cas) " +
                                "VALUES ('" + Escapuj(Globals.User) + "', 'prac_mist_atrib', 'platnost_od', '" + ls_klic +
                                "', '" + Escapuj(atr_stare) + "', '" + Escapuj(atr_nov) + "', " +
                                SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" +
                                DateTime.Now.ToLongTimeString() + "')");
                        }
                    }
                    if (platnost_do != ad_nov_datdo)
                    {
                        if (platnost_do != null || ad_nov_datdo != null)
                        {
                            atr_stare = platnost_do.ToString();
                            string atr_nov = ad_nov_datdo.ToString();
                            SqlPrikaz.ExecuteNonQuery(
                                "INSERT INTO archiv_pis(uzivatel, tabulka, vyznam, klic, stare, nove, datum, cas) " +
                                "VALUES ('" + Escapuj(Globals.User) + "', 'prac_mist_atrib', 'platnost_do', '" + ls_klic +
                                "', '" + Escapuj(atr_stare) + "', '" + Escapuj(atr_nov) + "', " +
                                SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" +
                                DateTime.Now.ToLongTimeString() + "')");
                        }
                    }
                    if (stary_pripojit != ai_nov_pripojit)
                    {
                        atr_stare = stary_pripojit.ToString();
                        string atr_nov = ai_nov_pripojit.ToString();
                        SqlPrikaz.ExecuteNonQuery(
                            "INSERT INTO archiv_pis(uzivatel, tabulka, vyznam, klic, stare, nove, datum, cas) " +
                            "VALUES ('" + Escapuj(Globals.User) + "', 'prac_mist_atrib', 'pripojit', '" + ls_klic + "', '" +
                            Escapuj(atr_stare) + "', '" + Escapuj(atr_nov) + "', " +
                            SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" +
                            DateTime.Now.ToLongTimeString() + "')");
                    }
                }
                int li_pocetzapisu = 0;
                try
                {
                    // Value and dates are updated only in the row al_id. pripojit is applied
                    // separately below.
                    li_pocetzapisu = SqlPrikaz.ExecuteNonQuery(
                        "UPDATE prac_mist_atrib SET " +
                        "hodnota = '" + Escapuj(as_nov_hodnota) + "', platnost_od = " +
                        SqlPrikaz.DateTimeToString(ad_nov_datod) +
                        ", platnost_do = " + SqlPrikaz.DateTimeToString(ad_nov_datdo) +
                        " WHERE id = " + al_id
                        , false);
                }
                catch (Exception e)
                {
                    Message = Message +
                              ReadGlobalResource.ZmenaTextu(
                                  "[%Pozor: hodnoty nebyly uloženy. Při ukládání vznikla chyba:%]") + " " +
                              e.Message + ", " + e.StackTrace;
                    return 0;
                }
                // The archive key records the old platnost_od, NULL included, along with place,
                // attribute and id.
                string klic = "id_pracmist=" + al_pracmist + " and cis_atributu=" + al_atribut + " and id=" + al_id;
                if (platnost_od == null)
                    klic = klic + " and platnost_od is null";
                else
                    klic = klic + " and platnost_od=" + SqlPrikaz.DateTimeToString(platnost_od);

                if (atr_stare != as_nov_hodnota)
                    DBArch.Insert("prac_mist_atrib", "hodnota", atr_stare, as_nov_hodnota, klic,
                        "AtributyPM.cs/UpdateM");
                if (platnost_od != ad_nov_datod)
                    if (platnost_od != null || ad_nov_datod != null)
                        DBArch.Insert("prac_mist_atrib", "platnost_od", platnost_od, ad_nov_datod, klic,
                            "AtributyPM.cs/UpdateM");
                if (platnost_do != ad_nov_datdo)
                    if (platnost_do != null || ad_nov_datdo != null)
                        DBArch.Insert("prac_mist_atrib", "platnost_do", platnost_do, ad_nov_datdo, klic,
                            "AtributyPM.cs/UpdateM");
                if (stary_pripojit != ai_nov_pripojit)
                    DBArch.Insert("prac_mist_atrib", "pripojit", (long?)stary_pripojit, (long?)ai_nov_pripojit, klic,
                        "AtributyPM.cs/UpdateM");
                // A null blob text leaves the existing prac_mist_atrblob row untouched.
                if (ai_nov_blobtext != null)
                    SaveTextToAtrBlob(al_id, ai_nov_blobtext);

                // pripojit is written to every row of this place and attribute, not only to al_id.
                // The call is outside the try, so a failure here throws to the caller.
                SqlPrikaz.ExecuteNonQuery("UPDATE prac_mist_atrib SET pripojit = " + ai_nov_pripojit +
                                          " WHERE id_pracmist = " + al_pracmist + " AND cis_atributu = " +
                                          al_atribut, false);
                return li_pocetzapisu;
            }
        }

        /// <summary>
        /// Update without pripojit or blob text. pripojit is set to 0 on the place's rows of this
        /// attribute, and the blob stays as it is.
        /// </summary>
        public static int Update(int al_pracmist, int al_atribut, int al_id, string as_nov_hodnota,
            DateTime? ad_nov_datod, DateTime? ad_nov_datdo, ref string Message)
        {
            return Update(al_pracmist, al_atribut, al_id, as_nov_hodnota, ad_nov_datod, ad_nov_datdo, 0, null,
                ref Message);
        }

        /// <summary>
        /// Stores popis as the prac_mist_atrblob text for attribute row id. It creates the blob row
        /// first if needed. A null popis does nothing and returns 0; otherwise the result is the
        /// changed-row count reported by the platform-specific UPDATE.
        /// </summary>
        public static int SaveTextToAtrBlob(int id, string popis)
        {
            int sloupce = 0;
            if (popis != null)
            {
                // A count of 0 means there is no blob row yet. The -1 is passed as the default,
                // and it also leads to the insert below.
                sloupce = SqlPrikaz.ExecuteScalarInt32(
                    "SELECT COUNT(*) FROM prac_mist_atrblob WHERE id = " + id, -1);
                if (sloupce <= 0)
                {
                    sloupce =
                        SqlPrikaz.ExecuteNonQuery("INSERT INTO prac_mist_atrblob ( id ) VALUES ( " + id + " )");
                }
                popis = popis == null ? string.Empty : popis;
                // Informix and SqlClient receive the text as this byte array from
                // StringToUnicodeByteArray. Odbc and OracleClient bind the string itself.
                byte[] pole = SqlPrikaz.StringToUnicodeByteArray(popis);
                string sqlText;
                System.Data.Common.DbCommand cmdp;
                string sqlTextOra;
                System.Data.Common.DbCommand cmdpOra;
                OdbcParameter pomparodbc;
                // The SQL form depends on the configured provider. For a platform name not listed,
                // no UPDATE runs and the result of the count or insert above is returned.
                switch (DbPlatforma.GetPlatformaString())
                {
                    case "Informix":
                        // The ? markers are positional, so popis must be added before id.
                        sqlText = "UPDATE prac_mist_atrblob SET popis = ? WHERE id = ?";
                        cmdp = Globals.Db.GetSqlStringCommand(sqlText);
                        Globals.Db.AddInParameter(cmdp, "@popis", DbType.Binary, pole);
                        Globals.Db.AddInParameter(cmdp, "@id", DbType.Int32, id);
                        sloupce = SqlPrikaz.ExecuteNonQuery(cmdp, false);
                        break;
                    case "Odbc":
                        sqlText = "UPDATE prac_mist_atrblob SET popis = ? WHERE id = ?";
                        cmdp = Globals.Db.GetSqlStringCommand(sqlText);
                        // ODBC binds the string with OdbcType.Text instead of the byte array.
                        pomparodbc = new OdbcParameter("@popis", OdbcType.Text);
                        pomparodbc.Value = popis;
                        cmdp.Parameters.Add(pomparodbc);
                        Globals.Db.AddInParameter(cmdp, "@id", DbType.Int32, id);
                        sloupce = SqlPrikaz.ExecuteNonQuery(cmdp, false);
                        break;
                    case "SqlClient":
                        // Named @ parameters are matched by name, so adding id before popis is
                        // fine here.
                        sqlText = "UPDATE prac_mist_atrblob SET popis = @popis WHERE id = @id";
                        cmdp = Globals.Db.GetSqlStringCommand(sqlText);
                        Globals.Db.AddInParameter(cmdp, "@id", DbType.Int32, id);
                        Globals.Db.AddInParameter(cmdp, "@popis", DbType.Binary, pole);
                        sloupce = SqlPrikaz.ExecuteNonQuery(cmdp, false);
                        break;
                    case "OracleClient":
                        // Oracle uses :name markers, and its parameter names are given without a
                        // prefix.
                        sqlTextOra = "UPDATE prac_mist_atrblob SET popis = :popis WHERE id = :id";
                        cmdpOra = Globals.Db.GetSqlStringCommand(sqlTextOra);
                        Globals.Db.AddInParameter(cmdpOra, "id", DbType.Int32, id);
                        Globals.Db.AddInParameter(cmdpOra, "popis", DbType.Binary, popis);
                        sloupce = SqlPrikaz.ExecuteNonQuery(cmdpOra, false);
                        break;
                }
            }
            return sloupce;
        }

        /// <summary>
        /// Gives a newly placed work place id a placeholder for every attribute its ancestor has
        /// and it lacks. Linked attributes are rebuilt under each new placeholder, and each
        /// attribute is then pushed further down to id's own descendants.
        /// </summary>
        public static void PridatDedeneAtributy(int id, int id_predka)
        {
            int cisat, ci;
            IDataReader dr, dr2;
            // Attribute 57 and rows created through a link (id_provazani set) are not copied.
            // Linked rows are recreated from atributy.propojeno_s below.
            dr = SqlPrikaz.ExecuteReader(
                "SELECT DISTINCT cis_atributu FROM prac_mist_atrib WHERE id_pracmist = " + id_predka +
                " AND cis_atributu <> 57 AND id_provazani IS NULL");
            while (dr.Read())
            {
                // The attribute number is read as Int16, and a NULL becomes 0, which is skipped.
                cisat = GetNullOrData.GetInt16(dr, 0, (short)0);
                if (cisat != 0)
                {
                    if (
                        SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " + id +
                                                     " AND cis_atributu = " + cisat) == 0)
                    {
                        // The placeholder has NULL value and dates and pripojit 0; its new id ci
                        // becomes the link target.
                        ci = SqlPrikaz.InsertWithSerial(
                            "INSERT INTO prac_mist_atrib (id_pracmist, cis_atributu, pripojit, id ) VALUES ( " +
                            id + ", " + cisat + ", 0 , {0} )", "prac_mist_atrib", "id");
                        // Each attribute whose propojeno_s points at cisat gets its own
                        // placeholder tied to ci through id_provazani.
                        dr2 = SqlPrikaz.ExecuteReader(
                            "SELECT DISTINCT cis_atributu FROM atributy WHERE propojeno_s = " +
                            cisat);
                        while (dr2.Read())
                        {
                            int cisla = GetNullOrData.GetInt16(dr2, 0, (short)0);
                            // Existing rows of the linked attribute are deleted first, so the
                            // place ends with exactly one linked placeholder per linked attribute.
                            SqlPrikaz.ExecuteNonQuery(
                                "DELETE FROM prac_mist_atrib WHERE id_pracmist = " + id +
                                " AND cis_atributu = " +
                                cisla);
                            SqlPrikaz.InsertWithSerial(
                                "INSERT INTO prac_mist_atrib (id_pracmist, cis_atributu, pripojit, id, id_provazani) " +
                                "VALUES ( " + id + ", " + cisla + ", 0 , {0}, " + ci + " )", "prac_mist_atrib", "id");
                        }
                        dr2.Close();
                    }
                    // Runs even when id already had the attribute, so descendants of id are still
                    // brought up to date.
                    ZdeditAtributPotomkum(id, cisat);
                }
            }
            dr.Close();
        }

        /// <summary>
        /// Makes every descendant of a work place carry attribute id_atributu. Each child without a
        /// row gets a NULL placeholder plus linked placeholders, and the method then recurses into
        /// that child. For example, with A above B above C, a call for A visits B and then C.
        /// </summary>
        public static void ZdeditAtributPotomkum(int id_pracmist, int id_atributu)
        {
            // Attribute 57 is never propagated, matching its exclusion in PridatDedeneAtributy.
            if (id_atributu == 57) return;
            IDataReader dr, dr2;
            int ci;
            // The child ids are read into a list and the reader is closed before any insert or
            // recursion runs on the connection.
            dr = SqlPrikaz.ExecuteReader("SELECT id_pracmist FROM prac_mist WHERE id_predka = " + id_pracmist);
            List<int> lseznam = new List<int>();
            while (dr.Read())
                lseznam.Add(GetNullOrData.GetInt32(dr, 0, 0));
            dr.Close();
            foreach (int li_potomek in lseznam)
            {
                // A child that already has any row for the attribute keeps it unchanged. Its own
                // children are still visited.
                if (SqlPrikaz.ExecuteScalarInt32(
                        "SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " + li_potomek +
                        " AND cis_atributu = " + id_atributu) == 0)
                {
                    ci = SqlPrikaz.InsertWithSerial("INSERT INTO prac_mist_atrib " +
                                                    "(id_pracmist, cis_atributu, pripojit, id ) " +
                                                    "VALUES ( " + li_potomek + ", " + id_atributu + ", 0 , {0} )",
                        "prac_mist_atrib", "id");
                    // Same linked-attribute rebuild as in PridatDedeneAtributy: for each attribute
                    // whose propojeno_s is id_atributu, old rows are deleted and a placeholder
                    // tied to ci is inserted.
                    dr2 = SqlPrikaz.ExecuteReader(
                        "SELECT DISTINCT cis_atributu FROM atributy WHERE propojeno_s  = " + id_atributu);
                    while (dr2.Read())
                    {
                        int ls_cis_atributu = GetNullOrData.GetInt16(dr2, 0, (short)0);
                        SqlPrikaz.ExecuteNonQuery(
                            "DELETE FROM prac_mist_atrib WHERE id_pracmist = " + li_potomek +
                            " AND cis_atributu = " + ls_cis_atributu);
                        SqlPrikaz.InsertWithSerial("INSERT INTO prac_mist_atrib " +
                                                   "(id_pracmist, cis_atributu, pripojit, id, id_provazani) " +
                                                   "VALUES ( " + li_potomek + ", " + ls_cis_atributu +
                                                   ", 0 , {0}, " + ci + " )", "prac_mist_atrib", "id");
                    }
                    dr2.Close();
                }
                // Recursion happens for every child, whether or not it needed a new row.
                ZdeditAtributPotomkum(li_potomek, id_atributu);
            }
        }

        /// <summary>
        /// Removes attribute row al_id. When it is the place's only row for the attribute and the
        /// ancestor place also has the attribute, the row is blanked instead, so the value falls
        /// back to the ancestor's. Returns 1 on success or 0 after appending the reason to Message.
        /// </summary>
        public static int Delete(int al_idpracmist, int al_cisatrib, int al_id, ref string Message)
        {
            int al_poc_at;
            SqlPrikaz.ExecuteScalarInt32("SELECT id_provazani FROM prac_mist_atrib WHERE id = " + al_id, 0);
            // After this block al_poc_at is greater than 0 only in the blanking case. In every
            // other case it is 0 and the row is deleted outright; for example, a place with two
            // rows for the attribute gets row al_id deleted.
            al_poc_at = (int)SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM prac_mist_atrib WHERE id_pracmist = " +
                                                     al_idpracmist + " AND cis_atributu = " + al_cisatrib);
            if (al_poc_at == 1)
            {
                int? li_predek =
                    SqlPrikaz.ExecuteScalarInt32("SELECT id_predka FROM prac_mist WHERE id_pracmist = " +
                                                 al_idpracmist);
                // A null ancestor, or an ancestor without this attribute, means the row is
                // deleted.
                if (li_predek != null)
                {
                    al_poc_at = 0;
                    // DISTINCT id_pracmist returns the ancestor's own id when it holds the
                    // attribute, so any positive result means the ancestor has it.
                    al_poc_at = (int)SqlPrikaz.ExecuteScalarInt32(
                        "SELECT DISTINCT id_pracmist FROM prac_mist_atrib WHERE id_pracmist = " + li_predek +
                        " AND cis_atributu = " + al_cisatrib);
                    if (al_poc_at > 0)
                    {
                        string pomtext = ReadGlobalResource.ZmenaTextu(
                            "[%Tato vlastnost nebude smazána, ale její hodnota bude smazáním převzána z předka%]");
                        // The notice is appended once, even if Delete runs several times with the
                        // same Message.
                        if (Message.Contains(pomtext) == false)
                            Message += pomtext;
                    }
                    else al_poc_at = 0;
                }
                else al_poc_at = 0;
            }
            else al_poc_at = 0;
            string atr_stare;
            DateTime? datod;
            // The old value and start date are read before anything changes, for the audit record
            // and the archive key. A missing row stops the method with 0.
            IDataReader dr = SqlPrikaz.ExecuteReader("SELECT hodnota, platnost_od FROM prac_mist_atrib WHERE id = " +
                                                     al_id);
            if (dr.Read())
            {
                atr_stare = GetNullOrData.GetString(dr, 0, (string)null, true);
                datod = GetNullOrData.GetDateTime(dr, 1);
            }
            else
            {
                Message = Message + ReadGlobalResource.ZmenaTextu(
                        "[%Hodnoty nelze uložit. Vlastnost č.{0} s id č.{1} neexistuje%]", al_cisatrib, al_id);
                return 0;
            }
            dr.Close();
            dr.Dispose();
            if (Zakaznik.IsCurrent("PLEAS"))
            {
                DateTime? ldt_datum;
                string ls_cas, ls_klic;
                ldt_datum = DateTime.Now;
                ls_cas = DateTime.Now.ToLongTimeString();
                ls_klic = "id_pracmist=" + al_idpracmist + ", cis_atributu=" + al_cisatrib;
                SqlPrikaz.ExecuteNonQuery(
                    "INSERT INTO archiv_pis(uzivatel, tabulka, vyznam, klic, stare, datum, cas) " +
                    "VALUES ('" + Escapuj(Globals.User) +
                    "', 'prac_mist_atrib', 'Mazání záznamu', '" + ls_klic + "', '" + Escapuj(atr_stare) + "', " +
                    SqlPrikaz.DateTimeToString(ldt_datum) + ", '" + ls_cas + "')", false);
            }

            bool li_pom = false;
            Exception e = null;
            // The blob row is removed before its parent row, and a failed blob delete skips the
            // row delete. The blanking branch keeps the blob and only clears value, dates and
            // pripojit.
            if (al_poc_at == 0)
            {
                try
                {
                    SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist_atrblob WHERE id = " + al_id);
                }
                catch (Exception ex)
                {
                    li_pom = true;
                    e = ex;
                }
                if (!li_pom)
                {
                    try
                    {
                        SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist_atrib WHERE id = " + al_id);
                    }
                    catch (Exception ex)
                    {
                        li_pom = true;
                        e = ex;
                    }
                }
            }
            else
            {
                try
                {
                    SqlPrikaz.ExecuteNonQuery(
                        "UPDATE prac_mist_atrib SET hodnota = null, platnost_od = null, platnost_do = null, pripojit = 0 WHERE id = " +
                        al_id);
                }
                catch (Exception ex)
                {
                    li_pom = true;
                    e = ex;
                }
            }

            if (li_pom)
            {
                Message = Message +
                          ReadGlobalResource.ZmenaTextu("[%Pozor: Při mazání hodnoty vznikla chyba:%]") + " " +
                          e.Message + ", " + e.StackTrace;
                return 0;
            }
            // The archive key identifies the removed or blanked row by its old value and old
            // platnost_od, with NULL written as "is null".
            string ls_klicn = "id_pracmist=" + al_idpracmist + " and cis_atributu=" + al_cisatrib + " and id=" +
                              al_id;
            if (atr_stare == null)
                ls_klicn = ls_klicn + " and hodnota is null";
            else
                ls_klicn = ls_klicn + " and hodnota='" + Escapuj(atr_stare) + "'";
            if (datod == null)
                ls_klicn = ls_klicn + " and platnost_od is null";
            else
                ls_klicn = ls_klicn + " and platnost_od=" + SqlPrikaz.ValueToString(datod);
            // Both branches are archived the same way, as a deletion of that row.
            DBArch.Insert("D", "prac_mist_atrib", ls_klicn, "AtributyPM.cs/DeleteM");
            return 1;
        }

        /// <summary>
        /// Ends the row that matches place, id, attribute and value as of ad_dat_konce. A row that
        /// starts on or after that date is deleted. A row still running after it, or with no end,
        /// gets platnost_do set to the date, and a row ending earlier is left alone.
        /// </summary>
        public static void UkoncitVlastnost(int id_pracmista, int al_atribut, int al_id, string as_nov_hodnota,
            DateTime ad_dat_konce)
        {
            DateTime? platnost_od =
                default(DateTime?);

            DateTime? platnost_do =
                default(DateTime?);

            bool lexistuje = false;

            // Matching on hodnota as well as id means nothing changes unless the row still holds
            // as_nov_hodnota.
            string sql = "select platnost_od, platnost_do from prac_mist_atrib where id_pracmist=@id_pracmist and id = @id " +
                           " and cis_atributu = @cis_atributu " +
                           " and hodnota = @hodnota";
            // The same parameter collection is used for the SELECT, the DELETE and the UPDATE.
            ParametryPrikazu pole = new ParametryPrikazu() {
                                new VelmeZo("id_pracmist", DbType.Int32, id_pracmista),
                                new VelmeZo("id", DbType.Int32, al_id),
                                new VelmeZo("cis_atributu", DbType.Int32, al_atribut),
                                new VelmeZo("hodnota", DbType.String, as_nov_hodnota),
                                new VelmeZo("konec", DbType.Date, ad_dat_konce)
                            };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql,pole))
            {
                if (dr.Read())
                {
                    platnost_od =GetNullOrData.GetDateTime(dr, 0);
                    platnost_do = GetNullOrData.GetDateTime(dr, 1);
                    lexistuje = true;
                }
            }
            if (lexistuje)
            {
                // A NULL start compares false here, so an open-started row is shortened rather
                // than deleted. Example: start 2022-01-01 with end date 2021-06-30 deletes the
                // row; start 2020-01-01 with no end gets platnost_do 2021-06-30.
                if (platnost_od >= ad_dat_konce)
                {
                    SqlPrikaz.ExecuteNonQuery(
		          "delete from prac_mist_atrib where id_pracmist=@id_pracmist " +
		          " and id = @id " +
		          " and cis_atributu = @cis_atributu " +
		          " and hodnota = @hodnota"
		        ,true,pole);
                }
                else
                {
                    if (platnost_do > ad_dat_konce || platnost_do == null)
                    {
                        SqlPrikaz.ExecuteNonQuery(
                       "update prac_mist_atrib set platnost_do=@konec " +
                       "where id_pracmist=@id_pracmist " +
		       " and id = @id " +
		       " and cis_atributu = @cis_atributu " +
		       " and hodnota = @hodnota"
                        ,true,pole);
                    }
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null input returns null.
        /// </summary>
        private static string Escapuj(string hodnota)
        {
            return hodnota == null ? null : hodnota.Replace("'", "''");
        }
    }
}
