/*
 * Applies a personal-data change request to an employee's stored records: family members,
 * education, language skills and phone contacts. Each Zapis method loads the employee's current
 * rows through Zamestnanec and the request's items by poz.Hlavicka.id_poz. It then rewrites only
 * the columns that differ, and inserts items that have no matching stored row. Family-member and
 * education items flagged smazano are deleted and archived through DBArch. For languages and
 * contacts, stored rows that no longer appear in the request list are deleted instead. Every
 * statement is scoped by poz.Hlavicka.os_cislo, so only that employee's rows are touched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using static AlriDor.Pozadavky.Pozadavekzmosudaju;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {

        /// <summary>
        /// Runs in two passes: first every item not flagged smazano is updated or inserted, then
        /// every flagged item is deleted. An item is updated only when its id_rod_prisl is positive
        /// and found among the rows loaded at the start. Otherwise it is inserted as a new row with
        /// a fresh key.
        /// </summary>
        public static void ZapisRodprisl(Str_pozadavek poz)
        {
            Zamestnanec zm = new Zamestnanec();
            // The loaded table is used only as a lookup by id_rod_prisl, to find the current
            // values to compare against. It is read once before any write, so rows inserted
            // further down are not in it.
            DataTable dtrp = zm.RodinniPrislusnici(poz.Hlavicka.os_cislo, false, true);

            List<StrRodPrisl> lrp = GetRodPrisl(poz.Hlavicka.id_poz);

            foreach (StrRodPrisl rp in lrp)
            {
                if (rp.smazano == false)
                {
                    // An id of zero or below marks a new family member and goes straight to the
                    // insert below.
                    if (rp.id_rod_prisl > 0)
                    {
                        // The row is looked up again by the same filter before each column
                        // comparison, so each check below reads the same single matching row. If
                        // no row matches, the item falls through to the insert even though it
                        // already has an id.
                        if (dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl)).Length > 0)
                        {
                            ParametryPrikazu prp = new ParametryPrikazu();
                            // Collects "column=@param," fragments only for columns whose stored
                            // value differs from the request. The matching parameters go into prp
                            // in the same order, and the trailing comma is cut off before
                            // execution.
                            string update = "";
                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["vztah"]).NullOrEmptyEquals(rp.vztah) == false)
                            {
                                update = "vztah=@vztah,";
                                prp.Add(new VelmeZo("vztah", DbType.String, rp.vztah));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["jmeno"]).NullOrEmptyEquals(rp.jmeno) == false)
                            {
                                update += "jmeno=@jmeno,";
                                prp.Add(new VelmeZo("jmeno", DbType.String, rp.jmeno));
                            }
                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["prijmeni"]).NullOrEmptyEquals(rp.prijmeni) == false)
                            {
                                update += "prijmeni=@prijmeni,";
                                prp.Add(new VelmeZo("prijmeni", DbType.String, rp.prijmeni));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["rodne_jmeno"]).NullOrEmptyEquals(rp.rodne_jmeno) == false)
                            {
                                update += "rodne_jmeno=@rodne_jmeno,";
                                prp.Add(new VelmeZo("rodne_jmeno", DbType.String, rp.rodne_jmeno));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["rodne_cislo"]).NullOrEmptyEquals(rp.rodne_cislo) == false)
                            {
                                update += "rodne_cislo=@rodne_cislo,";
                                prp.Add(new VelmeZo("rodne_cislo", DbType.String, rp.rodne_cislo));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["ulice_trv"]).NullOrEmptyEquals(rp.ulice_trv) == false)
                            {
                                update += "ulice_trv=@ulice_trv,";
                                prp.Add(new VelmeZo("ulice_trv", DbType.String, rp.ulice_trv));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["misto_trv"]).NullOrEmptyEquals(rp.misto_trv) == false)
                            {
                                update += "misto_trv=@misto_trv,";
                                prp.Add(new VelmeZo("misto_trv", DbType.String, rp.misto_trv));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["psc_trv"]).NullOrEmptyEquals(rp.psc_trv) == false)
                            {
                                update += "psc_trv=@psc_trv,";
                                prp.Add(new VelmeZo("psc_trv", DbType.String, rp.psc_trv));
                            }

                            if (GetNullOrData.GetBool(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["spol_vyziv"]).NullEquals(rp.spol_vyziv) == false)
                            {
                                update += "spol_vyziv=@spol_vyziv,";
                                // The flag is stored as "a" when true; both false and null are
                                // written as a database null.
                                prp.Add(new VelmeZo("spol_vyziv", DbType.String, rp.spol_vyziv.HasValue ? rp.spol_vyziv.Value ? "a" : null : null));
                            }

                            // When the request's flag compares equal to false, the start date is
                            // cleared with a literal null and no parameter. Because this always
                            // adds a fragment, an UPDATE is issued for such an item even if
                            // nothing else changed.
                            if (BoolExtensions.NullEquals(false, rp.spol_vyziv) == true)
                            {
                                update += "spol_vyziv_od=null,";
                            }
                            else
                            {
                                DateTime? spol_vyziv_od = GetNullOrData.GetDateTime(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["spol_vyziv_od"]);
                                // Catches any difference between the stored and requested start
                                // date, including one side being null and the other holding a
                                // value. Two nulls count as equal.
                                if ((spol_vyziv_od != rp.spol_vyziv_od) || ((rp.spol_vyziv_od == null) && (spol_vyziv_od != null)) ||
                                    ((rp.spol_vyziv_od != null) && (spol_vyziv_od == null)))
                                {
                                    update += "spol_vyziv_od=@spol_vyziv_od,";
                                    prp.Add(new VelmeZoDatum("spol_vyziv_od", rp.spol_vyziv_od));
                                }
                            }

                            // The end date follows the same rule as the start date: cleared when
                            // the flag equals false, otherwise written only if it differs.
                            if (BoolExtensions.NullEquals(false, rp.spol_vyziv) == true)
                            {
                                update += "spol_vyziv_do=null,";
                            }
                            else
                            {
                                DateTime? spol_vyziv_do = GetNullOrData.GetDateTime(dtrp.Select(string.Format("id_rod_prisl={0}", rp.id_rod_prisl))[0]["spol_vyziv_do"]);
                                if ((spol_vyziv_do != rp.spol_vyziv_do) || ((rp.spol_vyziv_do == null) && (spol_vyziv_do != null)) ||
                                    ((rp.spol_vyziv_do != null) && (spol_vyziv_do == null)))
                                {
                                    update += "spol_vyziv_do=@spol_vyziv_do,";
                                    prp.Add(new VelmeZoDatum("spol_vyziv_do", rp.spol_vyziv_do));
                                }
                            }

                            // An empty fragment list means the stored row already matches, so no
                            // statement is run.
                            if (update.Length > 0)
                            {
                                // Drops the final comma, for example
                                // "jmeno=@jmeno,prijmeni=@prijmeni," becomes
                                // "jmeno=@jmeno,prijmeni=@prijmeni".
                                update = update.Substring(0, update.Length - 1);
                                // The key parameters are added after the changed columns. The
                                // WHERE clause needs both os_cislo and id_rod_prisl, so a row
                                // belonging to another employee cannot be changed.
                                prp.Add(new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo));
                                prp.Add(new VelmeZo("id_rod_prisl", DbType.Int32, rp.id_rod_prisl));
                                SqlPrikaz.ExecuteNonQuery(string.Format("update rod_prisl set {0} where os_cislo=@os_cislo and id_rod_prisl=@id_rod_prisl", update), true, prp);
                            }
                            // Skips the insert below once an existing row has been handled,
                            // whether or not it needed changes.
                            continue;
                        }
                    }

                    // Builds the insert parameters from every field of the item. datum_narozeni is
                    // set only here; the update branch never changes it.
                    ParametryPrikazu parRP = new ParametryPrikazu
                        {
                            new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                            new VelmeZo("vztah", DbType.String, rp.vztah),
                            new VelmeZo("jmeno", DbType.String, rp.jmeno),
                            new VelmeZo("prijmeni", DbType.String, rp.prijmeni),
                            new VelmeZo("rodne_jmeno", DbType.String, rp.rodne_jmeno),
                            new VelmeZo("rodne_cislo", DbType.String, rp.rodne_cislo),
                            new VelmeZo("misto_trv", DbType.String, rp.misto_trv),
                            new VelmeZo("ulice_trv", DbType.String, rp.ulice_trv),
                            new VelmeZo("psc_trv", DbType.String, rp.psc_trv),
                            new VelmeZo("datum_narozeni",DbType.Date, rp.datum_narozeni),
                            new VelmeZoString("spol_vyziv", rp.spol_vyziv.HasValue ? rp.spol_vyziv.Value ? "a" : null : null),
                            new VelmeZoDatum("spol_vyziv_od", rp.spol_vyziv_od),
                            new VelmeZoDatum("spol_vyziv_do", rp.spol_vyziv_do)
                        };
                    // The {0} slot in the statement is where id_rod_prisl goes. InsertWithSerial
                    // receives the table and key column names to fill it, and takes the parameter
                    // list by ref.
                    SqlPrikaz.InsertWithSerial("insert into rod_prisl (id_rod_prisl,os_cislo,vztah, jmeno, prijmeni, rodne_jmeno, rodne_cislo, misto_trv, ulice_trv, psc_trv, datum_narozeni,spol_vyziv, spol_vyziv_od, spol_vyziv_do) values ({0},@os_cislo, @vztah, @jmeno, @prijmeni, @rodne_jmeno, @rodne_cislo, @misto_trv, @ulice_trv, @psc_trv, @datum_narozeni, @spol_vyziv, @spol_vyziv_od, @spol_vyziv_do)", "rod_prisl", "id_rod_prisl", ref parRP, true);
                }
            }

            // Deletion runs after all updates and inserts, for every item flagged smazano,
            // whatever its id.
            foreach (StrRodPrisl rp in lrp.Where(aa => aa.smazano == true))
            {
                ParametryPrikazu parDel = new ParametryPrikazu
                {
                    new VelmeZoOsCislo(poz.Hlavicka.os_cislo),
                    new VelmeZoInt32("id_rod_prisl", rp.id_rod_prisl)
                };
                SqlPrikaz.ExecuteNonQuery("delete from rod_prisl where os_cislo=@os_cislo and id_rod_prisl=@id_rod_prisl", false, parDel);
                // Records the deletion in the archive under code "D". The condition text is built
                // from os_cislo, jmeno and prijmeni, with single quotes doubled so each name stays
                // a valid SQL string literal.
                DBArch.Insert("D", "rod_prisl", string.Format("os_cislo={0} and jmeno='{1}' and prijmeni='{2}' ",
                    poz.Hlavicka.os_cislo, rp.jmeno?.Replace("'", "''"), rp.prijmeni?.Replace("'", "''")), "Pozadavekzmosudaju.ZapisRodprisl");
            }
        }

        /// <summary>
        /// Same update-or-insert-then-delete flow as ZapisRodprisl, but for education records. An
        /// item is treated as existing when id_vzdelani is not null and matches a loaded row.
        /// String values are trimmed and cut to fixed lengths (3, 8, 10, 15, 30, 50, 100) before
        /// they are written.
        /// </summary>
        public static void ZapisVzdelani(Str_pozadavek poz)
        {
            Zamestnanec zm = new Zamestnanec();
            DataTable dtrp = zm.Vzdelani(poz.Hlavicka.os_cislo, false);

            List<StrVzdelani> lrp = GetVzdelani(poz.Hlavicka.id_poz);

            foreach (StrVzdelani rp in lrp)
            {
                if (rp.smazano == false)
                {
                    if (rp.id_vzdelani != null)
                    {
                        if (dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani)).Length > 0)
                        {
                            ParametryPrikazu prp = new ParametryPrikazu();
                            string update = "";

                            // Both sides are reduced to "a" or "n" before comparing. The stored
                            // value counts as "a" only if it is exactly "a", and the request's
                            // value only if it is true. For example, a stored null and a requested
                            // null both become "n", so no update is made.
                            if ((GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["ved_kval"]) == "a" ? "a" : "n") != (rp.ved_kval == true ? "a" : "n"))
                            {
                                update = "ved_kval=@ved_kval,";
                                prp.Add(new VelmeZo("ved_kval", DbType.String, rp.ved_kval == true ? "a" : "n"));
                            }
                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["stupen"]).NullOrEmptyEquals(rp.stupen) == false)
                            {
                                update += "stupen=@stupen,";
                                // The comparison above uses the untrimmed request value, while the
                                // value written is trimmed and cut to 3 characters.
                                prp.Add(new VelmeZo("stupen", DbType.String, rp.stupen.SafeTrim().Left(3)));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["druh_zkousky"]).NullOrEmptyEquals(rp.druh_zkousky) == false)
                            {
                                update += "druh_zkousky=@druh_zkousky,";
                                prp.Add(new VelmeZo("druh_zkousky", DbType.String, rp.druh_zkousky.SafeTrim().Left(10)));
                            }

                            // The completion year is compared as a plain integer inequality rather
                            // than through the null-tolerant helpers used for the strings.
                            if (GetNullOrData.GetInt32(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["rok_ukonc"]) != rp.rok_ukonc)
                            {
                                update += "rok_ukonc = @rok_ukonc,";
                                prp.Add(new VelmeZo("rok_ukonc", DbType.Int32, rp.rok_ukonc));
                            }
                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["titul"]).NullOrEmptyEquals(rp.titul) == false)
                            {
                                // The loaded table exposes this field as titul, but the database
                                // column written is tit, with parameter name titul.
                                update += "tit=@titul,";
                                prp.Add(new VelmeZo("titul", DbType.String, rp.titul.SafeTrim().Left(15)));
                            }
                            // Compared with a trimmed ordinary inequality rather than
                            // NullOrEmptyEquals. A stored null against a requested empty string
                            // (or the reverse) counts as a change and triggers an update.
                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["kod_oboru_trex"])?.Trim() != rp.kod_oboru_trex?.Trim())
                            {
                                update += "kod_oboru_trex=@kod_oboru_trex,";
                                prp.Add(new VelmeZo("kod_oboru_trex", DbType.String, rp.kod_oboru_trex.SafeTrim().Left(30)));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["skola"]).NullOrEmptyEquals(rp.skola) == false)
                            {
                                update += "skola=@skola,";
                                prp.Add(new VelmeZo("skola", DbType.String, rp.skola.SafeTrim().Left(100)));
                            }

                            if (GetNullOrData.GetString(dtrp.Select(string.Format("id_vzdelani={0}", rp.id_vzdelani))[0]["zamereni"]).NullOrEmptyEquals(rp.zamereni) == false)
                            {
                                update += "zamereni=@zamereni,";
                                prp.Add(new VelmeZo("zamereni", DbType.String, rp.zamereni.SafeTrim().Left(50)));
                            }
                            if (update.Length > 0)
                            {

                                // Removes the trailing comma before the fragments are placed into
                                // the SET clause.
                                update = update.Substring(0, update.Length - 1);
                                prp.Add(new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo));
                                prp.Add(new VelmeZo("id_vzdelani", DbType.Int32, rp.id_vzdelani));
                                SqlPrikaz.ExecuteNonQuery(string.Format("update vzdelani set {0} where os_cislo=@os_cislo and id_vzdelani=@id_vzdelani", update), true, prp);
                            }
                            // Prevents an existing education row from also being inserted as a new
                            // one.
                            continue;
                        }
                    }

                    // The {0} slot takes the new id_vzdelani produced by InsertWithSerial. obor is
                    // written only on insert; the update branch never changes it.
                    string insert = "insert into vzdelani (id_vzdelani, os_cislo, stupen, obor, ved_kval,tit, skola, zamereni, druh_zkousky, rok_ukonc, kod_oboru_trex) values ({0}, @os_cislo, @stupen, @obor, @ved_kval,@tit, @skola, @zamereni, @druh_zkousky, @rok_ukonc, @kod_oboru_trex)";
                    ParametryPrikazu parRP = new ParametryPrikazu
                        {
                            new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                            new VelmeZo("stupen", DbType.String, rp.stupen.SafeTrim().Left(3)),
                            new VelmeZo("obor", DbType.String, rp.obor.SafeTrim().Left(8)),
                            new VelmeZo("ved_kval", DbType.String, rp.ved_kval == true ? "a" : "n"),
                            new VelmeZo("tit", DbType.String, rp.titul.SafeTrim().Left(15)),
                            new VelmeZo("skola", DbType.String, rp.skola.SafeTrim().Left(100)),
                            new VelmeZo("zamereni", DbType.String, rp.zamereni.SafeTrim().Left(50)),
                            new VelmeZo("druh_zkousky", DbType.String, rp.druh_zkousky.SafeTrim().Left(10)),
                            new VelmeZo("rok_ukonc", DbType.Int32, rp.rok_ukonc),
                            new VelmeZo("kod_oboru_trex", DbType.String, rp.kod_oboru_trex.SafeTrim().Left(30))
                        };
                    // Uses the overload that takes the parameter list by value, unlike the ref
                    // call in ZapisRodprisl.
                    SqlPrikaz.InsertWithSerial(insert, "vzdelani", "id_vzdelani", true, parRP);

                }
            }

            // Removes every education item flagged smazano after all inserts and updates are done.
            foreach (StrVzdelani rp in lrp.Where(aa => aa.smazano == true))
            {
                ParametryPrikazu parDel = new ParametryPrikazu
                {
                    new VelmeZoOsCislo(poz.Hlavicka.os_cislo),
                    new VelmeZoInt32("id_vzdelani", rp.id_vzdelani)
                };
                SqlPrikaz.ExecuteNonQuery("delete from vzdelani where os_cislo=@os_cislo and id_vzdelani=@id_vzdelani", true, parDel);
                // Archives the deletion under code "D", identified by os_cislo, stupen and obor,
                // with quotes doubled for the SQL literal.
                DBArch.Insert("D", "vzdelani", string.Format("os_cislo={0} and stupen='{1}' and obor='{2}' ",
                    poz.Hlavicka.os_cislo, rp.stupen?.Replace("'", "''"), rp.obor?.Replace("'", "''")), "Pozadavekzmosudaju.ZapisVzdelani");
            }
        }

        /// <summary>
        /// Language items carry no delete flag. Each item in the request is updated when its id
        /// matches a loaded row and inserted otherwise. Any loaded row whose id is missing from the
        /// request list is then deleted, so the request list becomes the full set of languages.
        /// </summary>
        public static void ZapisJazyky(Str_pozadavek poz)
        {
            Zamestnanec zm = new Zamestnanec();
            // Loaded before any insert, so rows inserted by this method are not in this table. The
            // delete loop below therefore never removes them.
            DataTable dt = zm.JazykoveZnalosti(poz.Hlavicka.os_cislo, false);
            List<StrJazyky> lrp = GetJazyky(poz.Hlavicka.id_poz);


            foreach (StrJazyky rp in lrp)
            {
                if (rp.id_jaz_znal != null)
                {
                    if (dt.Select(string.Format("id_jaz_znal={0}", rp.id_jaz_znal)).Length > 0)
                    {
                        ParametryPrikazu prp = new ParametryPrikazu();
                        string update = "";
                        // Only stupen and druh_zkousky can change on an existing row; jazyk is set
                        // only when a row is inserted.
                        if (GetNullOrData.GetString(dt.Select(string.Format("id_jaz_znal={0}", rp.id_jaz_znal))[0]["stupen"]).NullOrEmptyEquals(rp.stupen) == false)
                        {
                            update = "stupen=@stupen,";
                            prp.Add(new VelmeZo("stupen", DbType.String, rp.stupen));
                        }
                        if (GetNullOrData.GetString(dt.Select(string.Format("id_jaz_znal={0}", rp.id_jaz_znal))[0]["druh_zkousky"]).NullOrEmptyEquals(rp.druh_zkousky) == false)
                        {
                            update += "druh_zkousky=@druh_zkousky,";
                            prp.Add(new VelmeZo("druh_zkousky", DbType.String, rp.druh_zkousky));
                        }
                        if (update.Length > 0)
                        {
                            update = update.Substring(0, update.Length - 1);
                            string sql = string.Format("update jaz_znal set {0} where os_cislo=@os_cislo and id_jaz_znal=@id_jaz_znal", update);
                            prp.Add(new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo));
                            prp.Add(new VelmeZo("id_jaz_znal", DbType.Int32, rp.id_jaz_znal));
                            SqlPrikaz.ExecuteNonQuery(sql, true, prp);
                        }
                        // Moves on to the next item once the existing row is handled, so it is not
                        // inserted again.
                        continue;
                    }
                }

                ParametryPrikazu parRP = new ParametryPrikazu
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                        new VelmeZo("jazyk", DbType.String, rp.jazyk),
                        new VelmeZo("stupen", DbType.String, rp.stupen),
                        new VelmeZo("druh_zkousky", DbType.String, rp.druh_zkousky)
                    };
                // The {0} slot is filled with the new id_jaz_znal by InsertWithSerial.
                SqlPrikaz.InsertWithSerial("insert into jaz_znal (id_jaz_znal, os_cislo,jazyk, stupen, druh_zkousky) values ({0},@os_cislo,@jazyk, @stupen, @druh_zkousky)", "jaz_znal", "id_jaz_znal", true, parRP);
            }

            // Compares every loaded row with every request item by id. A row whose id appears in
            // no item is deleted. For example, with stored ids 4 and 7 and request items with ids
            // 4 and null, row 7 is deleted.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Reads the stored key as an integer so it can be compared with each item's
                // id_jaz_znal.
                int id_jaz_znal = Convert.ToInt32(dt.Rows[i]["id_jaz_znal"]);
                bool nalezen = false;
                foreach (StrJazyky rp in lrp)
                {
                    if (rp.id_jaz_znal == id_jaz_znal)
                    {
                        nalezen = true;
                        break;
                    }
                }
                if (nalezen == false)
                {
                    ParametryPrikazu parDel = new ParametryPrikazu
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                        new VelmeZo("id_jaz_znal", DbType.Int32, id_jaz_znal)
                    };
                    SqlPrikaz.ExecuteNonQuery("delete from jaz_znal where os_cislo=@os_cislo and id_jaz_znal=@id_jaz_znal", true, parDel);
                }
            }
        }

        /// <summary>
        /// Contacts are matched by their kind (kam in the loaded table, tel_kam in the database)
        /// rather than by a numeric id. A matching kind with a different number is updated, an
        /// unmatched kind is inserted, and stored kinds missing from the request are deleted.
        /// </summary>
        public static void ZapisKontakty(Str_pozadavek poz)
        {
            Zamestnanec zm = new Zamestnanec(poz.Hlavicka.os_cislo);
            // The table is read once before any write. The delete loop below therefore sees only
            // contacts that existed at the start.
            DataTable dt = zm.Kontakty(null);
            ParametryPrikazu pp;
            List<StrKontakt> kontakty = GetKontakty(poz.Hlavicka.id_poz);

            foreach (StrKontakt rp in kontakty)
            {
                // Finds the stored contact of the same kind, using a filter string built from the
                // request's tel_kam.
                DataRow[] drp = dt.Select($"kam='{rp.tel_kam}'");
                if (drp.Length > 0)
                {
                    // The stored number in column kontakt is compared with the requested number by
                    // exact string inequality. Any difference, including case or spacing, rewrites
                    // tel_cislo.
                    string dbvalue = GetNullOrData.GetString(drp[0]["kontakt"], true);
                    if (rp.tel_cislo != dbvalue)
                    {
                        pp = new ParametryPrikazu();
                        pp.Add(new VelmeZo("tel_cislo", System.Data.DbType.String, rp.tel_cislo));
                        pp.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, poz.Hlavicka.os_cislo));
                        pp.Add(new VelmeZo("tel_kam", System.Data.DbType.String, rp.tel_kam));

                        SqlPrikaz.ExecuteNonQuery("update telefony set tel_cislo=@tel_cislo where os_cislo=@os_cislo and tel_kam=@tel_kam", true, pp);
                        // Clears the parameter list after execution; the next command always
                        // builds a new one anyway.
                        pp.Clear();
                    }
                }
                else
                {
                    // A kind not yet stored is inserted with its number. telefony has no generated
                    // key here, so the row is identified only by os_cislo and tel_kam.
                    pp = new ParametryPrikazu();
                    pp.Add(new VelmeZo("tel_cislo", System.Data.DbType.String, rp.tel_cislo));
                    pp.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, poz.Hlavicka.os_cislo));
                    pp.Add(new VelmeZo("tel_kam", System.Data.DbType.String, rp.tel_kam));
                    SqlPrikaz.ExecuteNonQuery("insert into telefony (os_cislo,tel_kam, tel_cislo) values (@os_cislo, @tel_kam, @tel_cislo)", true, pp);
                    pp.Clear();
                }
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The stored kind is trimmed before it is compared with the request's tel_kam. A
                // stored kind whose trimmed value matches no request item is deleted.
                string tel_kam = dt.Rows[i]["kam"].ToString().Trim();
                // Exists checks every request item for the same kind, so a kind that appears in
                // the request keeps its row even if its number was changed above.
                if (!kontakty.Exists(aa => aa.tel_kam == tel_kam))
                {
                    pp = new ParametryPrikazu();
                    pp.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, poz.Hlavicka.os_cislo));
                    pp.Add(new VelmeZo("tel_kam", System.Data.DbType.String, tel_kam));
                    SqlPrikaz.ExecuteNonQuery("delete from telefony where os_cislo=@os_cislo and tel_kam=@tel_kam", true, pp);
                    pp.Clear();
                }
            }

        }

    }
}
