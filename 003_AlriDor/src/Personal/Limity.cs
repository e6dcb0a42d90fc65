/*
 * Loads rows of the limity table into memory and checks each one against per-employee sums from
 * pichacky, giving one LimitStav row per limit, employee and unit. Sestava sets the period to the
 * first day of its month and calls of_check_limits. That method reloads ids_limity through
 * of_load_limits, RetriveLimity and of_kody_expand whenever the period falls outside the stored
 * range, then passes each matching limit to of_check_limit. of_check_limit first collects the
 * employees and then sums each unit inside the limit's window. FindLimitBySystyp, FindLimit and
 * ReadLimit query the database directly and do not touch the stored list or its range fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Personal
{
    /// <summary>
    /// Holds state between calls: ids_limity and the two range fields form a cache that
    /// of_check_limits refills whenever the requested period is outside the stored range.
    /// </summary>
    public class Limity
    {
        /// <summary>
        /// Start of the range ids_limity was last loaded for. Null, or the fixed sentinel date
        /// tested in of_check_limits, means nothing has been loaded yet.
        /// </summary>
        private System.Nullable<System.DateTime> id_obdobi_od;
        /// <summary>
        /// End of the loaded range. of_check_limits compares the requested period with it. Because
        /// that method loads with the same date for both ends, the range is a single day.
        /// </summary>
        private System.Nullable<System.DateTime> id_obdobi_do;
        /// <summary>
        /// Limits loaded by RetriveLimity, with any "from:to" ranges in mzd_pol already replaced by
        /// the expanded code lists. Shared by every of_check_limits call until the next reload.
        /// </summary>
        private List<Limit> ids_limity;

        public void of_load_limits(System.DateTime ad_obdobi_od, System.DateTime ad_obdobi_do)
        {
            // The list is created on the first call and cleared on later ones. Each load therefore
            // replaces the previous limits instead of appending to them, and RetriveLimity can
            // rely on the list existing.
            if (ids_limity == null)
            {
                ids_limity = new List<Limit>();
            }
            else
            {
                ids_limity.Clear();
            }

            // Must run after the list is ready, because RetriveLimity adds to ids_limity and does
            // not create it.
            RetriveLimity(ad_obdobi_od, ad_obdobi_do);

            // Jméno promněné "id_obdobi" v PB aplikaci je matoucí a nevýstižné, protože se zde neukládá ID období z tabulky období. 
            // V promněné se ukládá datum.
            id_obdobi_od = ad_obdobi_od;
            id_obdobi_do = ad_obdobi_do;

            // Expanze mzdových polí do kódů
            System.String ls_mzd_pol;
            System.String ls_kody_new;
            // Each mzd_pol is passed through of_kody_expand. Text without ":" comes back
            // unchanged. Text with ranges is replaced by the comma-separated codes found in
            // ciselnik.
            foreach (var ids_limit in ids_limity)
            {
                ls_mzd_pol = ids_limit.mzd_pol;
                ls_kody_new = of_kody_expand(ls_mzd_pol);
                // The length comparison decides whether the expanded text is written back. When
                // of_kody_expand returns its input unchanged, the stored value stays as it was.
                if (ls_mzd_pol.Length != ls_kody_new.Length)
                {
                    ids_limit.mzd_pol = ls_kody_new;
                }
            }
        }

        /// <summary>
        /// Report for a single employee: every limit is checked (code 0), no extra SQL condition is
        /// added, and all resulting rows are returned, not only the failed ones.
        /// </summary>
        public List<LimitStav> Sestava(System.DateTime obdobi, decimal oscislo)
        {
            var lst_result = new List<LimitStav>();

            // Any day of the month becomes day 1; for example, the 17th becomes the 1st.
            // of_check_limits compares this value with the loaded range and with
            // Globals.AktObdobi, and of_check_limit uses it as the window start for limit_obd 1,
            // so both overloads must pass the first day.
            System.DateTime ld_limits_od = new System.DateTime(obdobi.Year, obdobi.Month, 1);

            // The bool result of of_check_limits is dropped here. Callers see failures only
            // through the nesplnen flag on each returned row.
            of_check_limits(0, ld_limits_od, oscislo, "", false, ref lst_result);

            return lst_result;
        }

        /// <summary>
        /// Report over all employees. podminka is appended as raw SQL to the employee query in
        /// of_check_limit, and jen_prekrocene keeps only rows whose min or max check failed.
        /// </summary>
        public List<LimitStav> Sestava(System.DateTime obdobi, string podminka, bool jen_prekrocene)
        {
            var lst_result = new List<LimitStav>();

            System.DateTime ld_limits_od = new System.DateTime(obdobi.Year, obdobi.Month, 1);

            // Employee number 0 disables the employee filter in of_check_limit, so every employee
            // of the limit's company that passes the other filters is reported.
            of_check_limits(0, ld_limits_od, 0, podminka, jen_prekrocene, ref lst_result);

            return lst_result;
        }

        /// <summary>
        /// Reads one limity row by id, using the same column mapping and defaults as RetriveLimity:
        /// a fixed start date when plati_od is null, id_podniku 1, os_cislo 0, empty mzd_pol,
        /// limit_na "O" and limit_obd 1. Returns null when no row exists. Unlike of_load_limits, it
        /// does not expand mzd_pol.
        /// </summary>
        public Limit ReadLimit(int ID)
        {
            Limit lstr_record = new Limit();
            string ls_sql;
            IDataReader lIDR_Result = null;

            // The id is turned into SQL text by SqlPrikaz.ValueToString and placed straight into
            // the statement.
            ls_sql = $"SELECT id,nazev,systyp,plati_od,plati_do,id_podniku,os_cislo,cislo_pom,druh_pom,prac_kat,min_dny,min_hod,min_castka,max_dny,max_hod,max_castka,mzd_pol,limit_na,limit_obd, min_saz, max_saz FROM limity WHERE id = {SqlPrikaz.ValueToString(ID)}";

            try
            {
                lIDR_Result = SqlPrikaz.ExecuteReader(ls_sql, null);
                // Only the first returned row is mapped; any further rows are ignored.
                if (lIDR_Result.Read())
                {
                    lstr_record.id = AlriDor.Data.GetNullOrData.GetInt32(lIDR_Result, "id", 0);
                    lstr_record.systyp = AlriDor.Data.GetNullOrData.GetInt16(lIDR_Result, "systyp");
                    lstr_record.nazev = AlriDor.Data.GetNullOrData.GetStringPreklad(lIDR_Result, "nazev");
                    lstr_record.plati_od = AlriDor.Data.GetNullOrData.GetDateTime(lIDR_Result, "plati_od", new System.DateTime(1980, 1, 1));
                    lstr_record.plati_do = AlriDor.Data.GetNullOrData.GetDateTime(lIDR_Result, "plati_do");
                    lstr_record.id_podniku = AlriDor.Data.GetNullOrData.GetInt32(lIDR_Result, "id_podniku", 1);
                    lstr_record.os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "os_cislo", 0);
                    lstr_record.cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(lIDR_Result, "cislo_pom");
                    lstr_record.druh_pom = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "druh_pom");
                    lstr_record.prac_kat = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "prac_kat");
                    lstr_record.mzd_pol = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "mzd_pol", string.Empty);
                    lstr_record.limit_na = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "limit_na", "O");
                    lstr_record.limit_obd = AlriDor.Data.GetNullOrData.GetInt16(lIDR_Result, "limit_obd", 1);
                    lstr_record.min_dny = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_dny");
                    lstr_record.max_dny = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_dny");
                    lstr_record.min_hod = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_hod");
                    lstr_record.max_hod = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_hod");
                    lstr_record.min_castka = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_castka");
                    lstr_record.max_castka = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_castka");
                    lstr_record.min_sazba = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_saz");
                    lstr_record.max_sazba = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_saz");
                }
                else
                {
                    // Null is what callers receive for an id with no row, so they must check for
                    // it before use.
                    lstr_record = null;
                }
            }
            finally
            {
                // The reader is closed in finally, so it is released even when a GetNullOrData
                // call throws partway through the mapping.
                if (lIDR_Result != null)
                {
                    lIDR_Result.Close();
                    lIDR_Result.Dispose();
                }
            }

            return lstr_record;
        }

        /// <summary>
        /// Returns the id of a limity row with the given systyp whose validity overlaps the period
        /// (plati_od on or before the end, plati_do null or on or after the start). Candidates are
        /// tried from most to least specific: the employee's employment relation, then the employee
        /// alone, then general rows when no employee is given, and finally general rows of the
        /// employee's company filtered by druh_pom and prac_kat. Returns 0 when nothing matches.
        /// </summary>
        public int FindLimitBySystyp(int ai_systyp, DateTime ad_obdobi_od, DateTime ad_obdobi_do, decimal? adc_oscislo, int? ai_cispom)
        {
            int ll_id_result;
            string ls_druh_pom;
            string ls_prac_kat;
            string ls_druh_pom_zam;
            Int16? li_prac_kat_zam;
            IDataReader lstr_result;
            int ll_id_podniku;
            System.Nullable<DateTime> rc_datum_ukonc;
            int ll_id = 0;

            // Step 1, run only when cislo_pom is given: a limit written for exactly this employee
            // and employment relation.
            if (ai_cispom != null)
            {
                // 0 is the fallback for an empty result, which the test below treats as "not
                // found".
                ll_id_result = SqlPrikaz.ExecuteScalarInt32(" select id from limity " +
                                                         " where systyp = " + SqlPrikaz.ValueToString(ai_systyp) +
                                                         " and os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                                                         " and cislo_pom = " + SqlPrikaz.ValueToString(ai_cispom) +
                                                         " and plati_od <= " + SqlPrikaz.ValueToString(ad_obdobi_do) +
                                                         " and (plati_do is Null or plati_do >= " + SqlPrikaz.ValueToString(ad_obdobi_od) + ")"
                                                         , 0);

                if (ll_id_result > 0)
                {
                    return ll_id_result;
                }
            }

            // Step 2: a limit written for the employee with no cislo_pom, which covers all of
            // their employment relations.
            if (adc_oscislo != null && adc_oscislo > 0)
            {
                ll_id_result = SqlPrikaz.ExecuteScalarInt32(" select id from limity " +
                                                         " where systyp = " + SqlPrikaz.ValueToString(ai_systyp) +
                                                         " and os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                                                         " and cislo_pom is NULL " +
                                                         " and plati_od <= " + SqlPrikaz.ValueToString(ad_obdobi_do) +
                                                         " and (plati_do is Null or plati_do >= " + SqlPrikaz.ValueToString(ad_obdobi_od) + ")"
                                                         , 0);

                if (ll_id_result > 0)
                {
                    return ll_id_result;
                }
            }

            //  Zamestnanec nenalezen, najdeme limit pro všechny
            if (adc_oscislo == null || (adc_oscislo != null && adc_oscislo == 0))
            {
                ll_id_result = SqlPrikaz.ExecuteScalarInt32(" select id from limity " +
                                                         " where systyp = " + SqlPrikaz.ValueToString(ai_systyp) +
                                                         " and os_cislo = 0 " +
                                                         " and cislo_pom is NULL " +
                                                         " and plati_od <= " + SqlPrikaz.ValueToString(ad_obdobi_do) +
                                                         " and (plati_do is Null or plati_do >= " + SqlPrikaz.ValueToString(ad_obdobi_od) + ")"
                                                         , 0);

                if (ll_id_result > 0)
                {
                    return ll_id_result;
                }
            }

            // Najít vhodný prac. poměr a v něm podminku
            if ((adc_oscislo != null && adc_oscislo > 0) && ai_cispom == null)
            {
                // The period end is copied into this variable and used as the latest allowed
                // datum_nastupu.
                rc_datum_ukonc = ad_obdobi_do;
                ll_id_podniku = ViceIco.GetIdPodnikuZamestnance(adc_oscislo.Value);

                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.druh_pom, l.prac_kat, p.druh_pom_j, p.prac_kateg " +
                              " from limity l, prac_pom p " +
                              " where l.systyp = " + SqlPrikaz.ValueToString(ai_systyp) +
                              " and l.id_podniku = " + SqlPrikaz.ValueToString(ll_id_podniku) +
                              " and l.os_cislo = 0 " +
                              " and l.cislo_pom is NULL " +
                              " and l.plati_od <= " + SqlPrikaz.ValueToString(ad_obdobi_do) +
                              " and (l.plati_do is Null or l.plati_do >= " + SqlPrikaz.ValueToString(ad_obdobi_od) + ") " +
                              " AND  p.os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                              " and datum_nastupu <=" + SqlPrikaz.ValueToString(rc_datum_ukonc) +
                              " and (datum_ukonc is NULL or datum_ukonc >=" + SqlPrikaz.ValueToString(ad_obdobi_od) + ")");
                // Rows are taken in the order the database returns them, and the first one that
                // passes both list tests below wins.
                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, "id", 0);
                    ls_druh_pom = AlriDor.Data.GetNullOrData.GetString(lstr_result, "druh_pom");
                    ls_prac_kat = AlriDor.Data.GetNullOrData.GetString(lstr_result, "prac_kat");
                    ls_druh_pom_zam = AlriDor.Data.GetNullOrData.GetString(lstr_result, "druh_pom_j");
                    li_prac_kat_zam = AlriDor.Data.GetNullOrData.GetInt16(lstr_result, "prac_kateg");

                    // Nulls become empty strings, so an empty druh_pom or prac_kat on the limit
                    // means "any", and a missing value on the employee can still be searched for.
                    ls_druh_pom = ls_druh_pom == null ? "" : ls_druh_pom;
                    ls_prac_kat = ls_prac_kat == null ? "" : ls_prac_kat;
                    ls_druh_pom_zam = ls_druh_pom_zam == null ? "" : ls_druh_pom_zam;
                    if (li_prac_kat_zam == null)
                    {
                        li_prac_kat_zam = 0;
                    }


                    // The limit's druh_pom is a comma list. Wrapping both sides in commas matches
                    // whole items only: for a list "A,B", searching ",A,B," finds ",B," but not
                    // ",AB,".
                    if (ls_druh_pom == "" || ("," + ls_druh_pom + ",").IndexOf("," + ls_druh_pom_zam + ",") > -1)
                    {
                        // prac_kateg is numeric and a null becomes 0, so it is compared as text: a
                        // limit with "1,3" and an employee category 3 gives ",1,3," containing
                        // ",3,".
                        if (ls_prac_kat == "" || ("," + ls_prac_kat + ",").IndexOf("," + li_prac_kat_zam.ToString() + ",") > -1)
                        {
                            // Jeden ARIS záznam obsahuje vlastnost a tudíž vyhovuje, konec
                            return ll_id;
                        }
                    }
                }
            }
            else if (adc_oscislo != null && adc_oscislo > 0 && ai_cispom != null && ai_cispom >= 0)
            {
                rc_datum_ukonc = ad_obdobi_do;
                ll_id_podniku = ViceIco.GetIdPodnikuZamestnance(adc_oscislo.Value);

                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.druh_pom, l.prac_kat, p.druh_pom_j, p.prac_kateg " +
                              " from limity l, prac_pom p " +
                              " where l.systyp = " + SqlPrikaz.ValueToString(ai_systyp) +
                              " and l.id_podniku = " + SqlPrikaz.ValueToString(ll_id_podniku) +
                              " and l.os_cislo = 0 " +
                              " and l.cislo_pom is NULL " +
                              " and l.plati_od <= " + SqlPrikaz.ValueToString(ad_obdobi_do) +
                              " and (l.plati_do is Null or l.plati_do >= " + SqlPrikaz.ValueToString(ad_obdobi_od) + ") " +
                              " AND  p.os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                              " and p.cislo_pom =  " + SqlPrikaz.ValueToString(ai_cispom) +
                              " and datum_nastupu <=" + SqlPrikaz.ValueToString(rc_datum_ukonc) +
                              " and (datum_ukonc is NULL or datum_ukonc >=" + SqlPrikaz.ValueToString(ad_obdobi_od) + ")");

                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, "id", 0);
                    ls_druh_pom = AlriDor.Data.GetNullOrData.GetString(lstr_result, "druh_pom");
                    ls_prac_kat = AlriDor.Data.GetNullOrData.GetString(lstr_result, "prac_kat");
                    ls_druh_pom_zam = AlriDor.Data.GetNullOrData.GetString(lstr_result, "druh_pom_j");
                    li_prac_kat_zam = AlriDor.Data.GetNullOrData.GetInt16(lstr_result, "prac_kateg");

                    ls_druh_pom = ls_druh_pom == null ? "" : ls_druh_pom;
                    ls_prac_kat = ls_prac_kat == null ? "" : ls_prac_kat;
                    ls_druh_pom_zam = ls_druh_pom_zam == null ? "" : ls_druh_pom_zam;
                    if (li_prac_kat_zam == null)
                    {
                        li_prac_kat_zam = 0;
                    }


                    if (ls_druh_pom == "" || ("," + ls_druh_pom + ",").IndexOf("," + ls_druh_pom_zam + ",") > -1)
                    {
                        if (ls_prac_kat == "" || ("," + ls_prac_kat + ",").IndexOf("," + li_prac_kat_zam.ToString() + ",") > -1)
                        {
                            // Jeden ARIS záznam obsahuje vlastnost a tudíž vyhovuje, konec
                            return ll_id;
                        }
                    }
                }
            }

            // 0 tells callers that no step produced a match.
            return 0;
        }

        /// <summary>
        /// Same search order as FindLimitBySystyp, but systyp 0 means any type, and a nonzero
        /// ai_kod must appear in the row's expanded mzd_pol. In steps 1 to 3 with a code, the first
        /// row containing it wins; without a code, the last row read is kept. In steps 4 and 5, the
        /// first row passing the list tests (and the code test, if any) wins. Returns 0 on no
        /// match.
        /// </summary>
        public int FindLimit(int ai_systyp, int ai_kod, DateTime ad_obdobi_od, DateTime ad_obdobi_do, decimal? adc_oscislo, int? ai_cispom)
        {
            int ll_id_result = 0;
            string ls_mzd_pol;
            string ls_druh_pom;
            string ls_prac_kat;
            string ls_druh_pom_zam;
            Int16? li_prac_kat_zam;

            IDataReader lstr_result;
            int ll_id_podniku;
            System.Nullable<DateTime> rc_datum_ukonc;
            int ll_id = 0;
            // "1=1" lets each query join its filters with " and " even when no systyp filter is
            // added.
            string ls_filtr_systyp = "1=1";
            string ls_filtr_datum = "1=1";

            // Musí být zadáno alespoň jedno z {typ limitu|kód úč. položky}
            if (ai_systyp == 0 && ai_kod == 0)
            {
                return 0;
            }

            if (ai_systyp > 0)
            {
                ls_filtr_systyp = "l.systyp = " + SqlPrikaz.ValueToString(ai_systyp);
            }

            // Overlap test shared by all steps below: a limit is valid in the period if it starts
            // on or before the end and is open-ended or ends on or after the start.
            ls_filtr_datum = " l.plati_od <= " + SqlPrikaz.ValueToString(ad_obdobi_do) +
                             " and (l.plati_do is Null or l.plati_do >= " + SqlPrikaz.ValueToString(ad_obdobi_od) + ")";

            // Musí platit
            //             systyp = vstup.systyp 
            //             Pokud je zadaný kód úč. položky 
            //     	     - musí se nacházet v seznamu l.kody
            //     	     - bere se první vyhovující záznam
            //     Pokud není zadaný kód úč. položky 
            //     	     - bere se první vyhovující záznam
            if (ai_cispom != null)
            {
                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.mzd_pol " +
                              " from limity l " +
                              " where " + ls_filtr_systyp +
                              " and l.os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                              " and l.cislo_pom = " + SqlPrikaz.ValueToString(ai_cispom) +
                              " and " + ls_filtr_datum);
                // Step 1: rows for this employee and cislo_pom. ll_id_result stays 0 unless the
                // no-code branch sets it.
                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, 0, 0);
                    ls_mzd_pol = AlriDor.Data.GetNullOrData.GetString(lstr_result, 1);

                    if (ai_kod > 0)
                    {
                        ls_mzd_pol = of_kody_expand(ls_mzd_pol);
                        // mzd_pol items are separated by "|" and matched as whole items. For
                        // example, "100|200" with code 200 gives "|100|200|", which contains
                        // "|200|", while code 20 finds nothing.
                        if (("|" + ls_mzd_pol + "|").Contains("|" + ai_kod.ToString() + "|"))
                        {
                            // Obsahuje (limit s nastavenou podmínkou na TÝP MZDY)
                            return ll_id;
                        }

                    }
                    else
                    {
                        // Without a code every row overwrites the previous one, so the last row
                        // read is the result.
                        ll_id_result = ll_id;
                    }

                }

                // With a code and no match, ll_id_result is still 0 here and the search moves on
                // to the next step.
                if (ll_id_result > 0)
                {
                    return ll_id_result;
                }
            }

            // Step 2: rows for this employee with no cislo_pom, checked with the same code rules
            // as step 1.
            if (adc_oscislo != null && adc_oscislo > 0)
            {
                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.mzd_pol " +
                              " from limity l" +
                              " where " + ls_filtr_systyp +
                              " and l.os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                              " and l.cislo_pom is NULL " +
                              " and " + ls_filtr_datum + "");
                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, 0, 0);
                    ls_mzd_pol = AlriDor.Data.GetNullOrData.GetString(lstr_result, 1);

                    if (ai_kod > 0)
                    {
                        ls_mzd_pol = of_kody_expand(ls_mzd_pol);
                        if (("|" + ls_mzd_pol + "|").Contains("|" + ai_kod.ToString() + "|"))
                        {
                            // Obsahuje (limit s nastavenou podmínkou na TÝP MZDY)
                            return ll_id;
                        }
                    }
                    else
                    {
                        ll_id_result = ll_id;
                    }
                }

                if (ll_id_result > 0)
                {
                    return ll_id_result;
                }
            }

            //  Zamestnanec nenalezen, najdeme limit pro všechny
            if (adc_oscislo == null || (adc_oscislo != null && adc_oscislo == 0))
            {
                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.mzd_pol " +
                              " from limity l" +
                              " where " + ls_filtr_systyp +
                              " and l.os_cislo = 0 " +
                              " and l.cislo_pom is NULL " +
                              " and " + ls_filtr_datum + "");
                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, 0, 0);
                    ls_mzd_pol = AlriDor.Data.GetNullOrData.GetString(lstr_result, 1);

                    if (ai_kod > 0)
                    {
                        ls_mzd_pol = of_kody_expand(ls_mzd_pol);
                        if (("|" + ls_mzd_pol + "|").Contains("|" + ai_kod.ToString() + "|"))
                        {
                            // Obsahuje (limit s nastavenou podmínkou na TÝP MZDY)
                            return ll_id;
                        }
                    }
                    else
                    {
                        ll_id_result = ll_id;
                    }
                }

                if (ll_id_result > 0)
                {
                    return ll_id_result;
                }
            }

            // Najít vhodný prac. poměr a v něm podminku
            if ((adc_oscislo != null && adc_oscislo > 0) && ai_cispom == null)
            {
                rc_datum_ukonc = ad_obdobi_do;
                ll_id_podniku = ViceIco.GetIdPodnikuZamestnance(adc_oscislo.Value);

                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.mzd_pol, l.druh_pom, l.prac_kat, p.druh_pom_j, p.prac_kateg " +
                              " from limity l, prac_pom p " +
                              " where " + ls_filtr_systyp +
                              " and l.id_podniku = " + SqlPrikaz.ValueToString(ll_id_podniku) +
                              " and l.os_cislo = 0 " +
                              " and l.cislo_pom is NULL " +
                              " and " + ls_filtr_datum + " " +
                              " AND  p.os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                              " and p.datum_nastupu <=" + SqlPrikaz.ValueToString(rc_datum_ukonc) +
                              " and (p.datum_ukonc is NULL or p.datum_ukonc >=" + SqlPrikaz.ValueToString(ad_obdobi_od) + ")");
                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, 0, 0);
                    ls_mzd_pol = AlriDor.Data.GetNullOrData.GetString(lstr_result, 1);
                    ls_druh_pom = AlriDor.Data.GetNullOrData.GetString(lstr_result, 2);
                    ls_prac_kat = AlriDor.Data.GetNullOrData.GetString(lstr_result, 3);
                    ls_druh_pom_zam = AlriDor.Data.GetNullOrData.GetString(lstr_result, 4);
                    li_prac_kat_zam = AlriDor.Data.GetNullOrData.GetInt16(lstr_result, 5);

                    ls_druh_pom = ls_druh_pom == null ? "" : ls_druh_pom;
                    ls_prac_kat = ls_prac_kat == null ? "" : ls_prac_kat;
                    ls_druh_pom_zam = ls_druh_pom_zam == null ? "" : ls_druh_pom_zam;
                    if (li_prac_kat_zam == null)
                    {
                        li_prac_kat_zam = 0;
                    }

                    if (ls_druh_pom == "" || ("," + ls_druh_pom + ",").IndexOf("," + ls_druh_pom_zam + ",") > -1)
                    {
                        if (ls_prac_kat == "" || ("," + ls_prac_kat + ",").IndexOf("," + li_prac_kat_zam.ToString() + ",") > -1)
                        {
                            // The code test is applied only after the druh_pom and prac_kat tests
                            // pass, so a code match alone is not enough.
                            if (ai_kod > 0)
                            {
                                ls_mzd_pol = of_kody_expand(ls_mzd_pol);
                                if (("|" + ls_mzd_pol + "|").Contains("|" + ai_kod.ToString() + "|"))
                                {
                                    // Obsahuje (ARIS záznam je OK + limit s nastavenou podmínkou na TÝP MZDY)
                                    return ll_id;
                                }
                            }
                            else
                            {
                                // Without a code, the first row whose lists fit the employee is
                                // returned at once.
                                return ll_id;
                            }
                        }
                    }
                }
            }
            else if (adc_oscislo != null && adc_oscislo > 0 && ai_cispom != null && ai_cispom >= 0)
            {
                rc_datum_ukonc = ad_obdobi_do;
                ll_id_podniku = ViceIco.GetIdPodnikuZamestnance(adc_oscislo.Value);

                lstr_result = SqlPrikaz.ExecuteReader(
                              " select l.id, l.mzd_pol, l.druh_pom, l.prac_kat, p.druh_pom_j, p.prac_kateg " +
                              " from limity l, prac_pom p " +
                              " where " + ls_filtr_systyp +
                              " and l.id_podniku = " + SqlPrikaz.ValueToString(ll_id_podniku) +
                              " and l.os_cislo = 0 " +
                              " and l.cislo_pom is NULL " +
                              " and " + ls_filtr_datum + " " +
                              " AND  p.os_cislo = " + SqlPrikaz.ValueToString(adc_oscislo) +
                              " and p.cislo_pom =  " + SqlPrikaz.ValueToString(ai_cispom) +
                              " and p.datum_nastupu <=" + SqlPrikaz.ValueToString(rc_datum_ukonc) +
                              " and (p.datum_ukonc is NULL or p.datum_ukonc >=" + SqlPrikaz.ValueToString(ad_obdobi_od) + ")");

                while (lstr_result.Read())
                {
                    ll_id = AlriDor.Data.GetNullOrData.GetInt32(lstr_result, 0, 0);
                    ls_mzd_pol = AlriDor.Data.GetNullOrData.GetString(lstr_result, 1);
                    ls_druh_pom = AlriDor.Data.GetNullOrData.GetString(lstr_result, 2);
                    ls_prac_kat = AlriDor.Data.GetNullOrData.GetString(lstr_result, 3);
                    ls_druh_pom_zam = AlriDor.Data.GetNullOrData.GetString(lstr_result, 4);
                    li_prac_kat_zam = AlriDor.Data.GetNullOrData.GetInt16(lstr_result, 5);

                    ls_druh_pom = ls_druh_pom == null ? "" : ls_druh_pom;
                    ls_prac_kat = ls_prac_kat == null ? "" : ls_prac_kat;
                    ls_druh_pom_zam = ls_druh_pom_zam == null ? "" : ls_druh_pom_zam;
                    if (li_prac_kat_zam == null)
                    {
                        li_prac_kat_zam = 0;
                    }

                    if (ls_druh_pom == "" || ("," + ls_druh_pom + ",").IndexOf("," + ls_druh_pom_zam + ",") > -1)
                    {
                        if (ls_prac_kat == "" || ("," + ls_prac_kat + ",").IndexOf("," + li_prac_kat_zam.ToString() + ",") > -1)
                        {
                            if (ai_kod > 0)
                            {
                                ls_mzd_pol = of_kody_expand(ls_mzd_pol);
                                if (("|" + ls_mzd_pol + "|").Contains("|" + ai_kod.ToString() + "|"))
                                {
                                    // Obsahuje (ARIS záznam je OK + limit s nastavenou podmínkou na TÝP MZDY)
                                    return ll_id;
                                }
                            }
                            else
                            {
                                return ll_id;
                            }
                        }
                    }
                }
            }

            // 0 means no step produced a matching row.
            return 0;
        }

        /// <summary>
        /// Appends every limity row overlapping the range and allowed by ViceIco.Podminka("limity")
        /// to ids_limity. The caller must have created or cleared the list first. The defaults
        /// match ReadLimit, and mzd_pol is left unexpanded for of_load_limits to handle.
        /// </summary>
        private void RetriveLimity(DateTime ad_obdobi_od, DateTime ad_obdobi_do)
        {
            ViceIco icoVm = new ViceIco();
            DateTime ldt_od = ad_obdobi_od;
            DateTime ldt_do = ad_obdobi_do;
            string ls_sql;
            IDataReader lIDR_Result = null;

            // The ORDER BY sets the order in which of_check_limits visits limits, and so the order
            // of the report rows.
            ls_sql = $"SELECT id,nazev,systyp,plati_od,plati_do,id_podniku,os_cislo,cislo_pom,druh_pom,prac_kat,min_dny,min_hod,min_castka,max_dny,max_hod,max_castka,mzd_pol,limit_na,limit_obd, min_saz, max_saz FROM limity WHERE plati_od <= {SqlPrikaz.ValueToString(ldt_do)} AND (plati_do is NULL OR plati_do >= {SqlPrikaz.ValueToString(ldt_od)}) AND {icoVm.Podminka("limity")} ORDER BY nazev, id, os_cislo";
            
            try
            {

                lIDR_Result = SqlPrikaz.ExecuteReader(ls_sql, null);
                while (lIDR_Result.Read())
                {
                    Limit lstr_new = new Limit();

                    lstr_new.id = AlriDor.Data.GetNullOrData.GetInt32(lIDR_Result, "id", 0);
                    lstr_new.systyp = AlriDor.Data.GetNullOrData.GetInt16(lIDR_Result, "systyp");
                    lstr_new.nazev = AlriDor.Data.GetNullOrData.GetStringPreklad(lIDR_Result, "nazev");
                    lstr_new.plati_od = AlriDor.Data.GetNullOrData.GetDateTime(lIDR_Result, "plati_od", new System.DateTime(1980, 1, 1));
                    lstr_new.plati_do = AlriDor.Data.GetNullOrData.GetDateTime(lIDR_Result, "plati_do");
                    lstr_new.id_podniku = AlriDor.Data.GetNullOrData.GetInt32(lIDR_Result, "id_podniku", 1);
                    lstr_new.os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "os_cislo", 0);
                    lstr_new.cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(lIDR_Result, "cislo_pom");
                    lstr_new.druh_pom = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "druh_pom");
                    lstr_new.prac_kat = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "prac_kat");
                    lstr_new.mzd_pol = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "mzd_pol", string.Empty);
                    lstr_new.limit_na = AlriDor.Data.GetNullOrData.GetString(lIDR_Result, "limit_na", "O");
                    lstr_new.limit_obd = AlriDor.Data.GetNullOrData.GetInt16(lIDR_Result, "limit_obd", 1);
                    lstr_new.min_dny = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_dny");
                    lstr_new.max_dny = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_dny");
                    lstr_new.min_hod = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_hod");
                    lstr_new.max_hod = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_hod");
                    lstr_new.min_castka = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_castka");
                    lstr_new.max_castka = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_castka");
                    lstr_new.min_sazba = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "min_saz");
                    lstr_new.max_sazba = AlriDor.Data.GetNullOrData.GetDecimal(lIDR_Result, "max_saz");

                    // Each row becomes a new Limit object, so later expansion of mzd_pol changes
                    // only the cached copy.
                    ids_limity.Add(lstr_new);
                }
            }
            finally
            {
                if (lIDR_Result != null)
                {
                    lIDR_Result.Close();
                    lIDR_Result.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks every limit that applies to ai_kod for the given period and adds the resulting
        /// rows to ads_cerpani. Returns false when at least one limit failed a min or max check.
        /// The loop keeps going after a failure, so every applicable limit contributes its rows.
        /// </summary>
        public bool of_check_limits(short ai_kod, DateTime ad_obdobi, decimal adc_oscislo, string podminka, bool jen_prekrocene, ref List<LimitStav> ads_cerpani)
        {
            bool lb_load;
            String ls_kody;
            String ls_message;

            bool lb_splnit = true;

            lb_load = false;
            // A null start or the sentinel date means no load has happened yet.
            if (id_obdobi_od == null)
            {
                //  nenaloadovana
                lb_load = true;
            }
            else if (id_obdobi_od == new System.DateTime(1900, 1, 1))
            {
                //  nenaloadovana
                lb_load = true;
            }
            else if (ad_obdobi < id_obdobi_od || ad_obdobi > id_obdobi_do)
            {
                //  je nutne provest nove nacteni
                lb_load = true;
            }

            // The load uses ad_obdobi for both ends, so the stored range is a single day and any
            // call with a different period triggers a new load.
            if (lb_load)
            {
                of_load_limits(ad_obdobi, ad_obdobi);
            }

            foreach (Limit ids_limit in ids_limity)
            {
                ls_kody = ids_limit.mzd_pol;

                // Code 0 selects every limit. Otherwise the code must be a whole "|"-separated
                // item of mzd_pol as it stands after expansion.
                if (ai_kod == 0 || ("|" + ls_kody + "|").Contains("|" + ai_kod.ToString() + "|"))
                {
                    // The per-limit message is discarded here; only the pass or fail result and
                    // the rows added to the list remain.
                    if (!of_check_limit(ids_limit, ad_obdobi, adc_oscislo, podminka, jen_prekrocene, ref ads_cerpani, out ls_message))
                    {
                        lb_splnit = false;
                    }
                }
            }

            return lb_splnit;
        }

        //  nacte data a overi splneni daneho limitu
        //  pokud byl limit splnen, je funkce true, pokud ne, je false
        //  text presne s limitem je v parametru a_message
        public bool of_check_limit(Limit astr_limit, DateTime ad_obdobi, decimal adc_oscislo, string as_podminka, bool ab_jen_prekrocene, ref List<LimitStav> ads_cerpani, out string as_message)
        {
            // Starts as true and becomes false on the first min or max failure for any employee of
            // this limit.
            bool lb_ok = true;
            as_message = "";

            //  jestli je zadan parametr cislo zamestnance
            //  a podminka je pro jine cislo, tak preskok
            if (adc_oscislo > 0 && astr_limit.os_cislo > 0 && adc_oscislo != astr_limit.os_cislo)
            {
                return true;
            }

            // These dates bound the employee query: the start is plati_od, or the period itself
            // when limit_obd is 1. The end is DateTimeExtensions.PosledniDen of plati_do when set,
            // otherwise of the period. They are recomputed per row later for the sums.
            System.DateTime ldt_od = astr_limit.plati_od;
            if (astr_limit.limit_obd == 1)
            {
                //od = 1. den mesice
                ldt_od = ad_obdobi;
            }

            System.DateTime ldt_do;
            if (astr_limit.plati_do != null)
            {
                ldt_do = AlriDor.Extensions.DateTimeExtensions.PosledniDen(astr_limit.plati_do.Value);
            }
            else
            {
                ldt_do = AlriDor.Extensions.DateTimeExtensions.PosledniDen(ad_obdobi);
            }

            // A null list is replaced here, and the ref parameter hands the new list back to the
            // caller.
            if (ads_cerpani == null)
            {
                ads_cerpani = new List<LimitStav>();
            }

            List<LimitStav> lds_temp = new List<LimitStav>();
            string ls_sql;
            // The select list depends on limit_na. "P" reads cislo_pom twice, so the min and max
            // read later are always equal. "O" takes the min and max cislo_pom per employee for
            // the GROUP BY below. Other values select no cislo_pom columns at all.
            if (astr_limit.limit_na == "P")
            {
                ls_sql = "SELECT " + "pracovnici.os_cislo, prijmeni, jmeno, kmen_str" + ", prac_pom.cislo_pom, prac_pom.cislo_pom";
            }
            else if (astr_limit.limit_na == "O")
            {
                ls_sql = "SELECT " + "pracovnici.os_cislo, prijmeni, jmeno, kmen_str" + ", min(prac_pom.cislo_pom), max(prac_pom.cislo_pom) ";
            }
            else
            {
                ls_sql = "SELECT " + "pracovnici.os_cislo, prijmeni, jmeno, kmen_str";
            }

            ls_sql += " FROM pracovnici, prac_pom ";
            ls_sql += " WHERE pracovnici.id_podniku = " + astr_limit.id_podniku;
            ls_sql += " and pracovnici.os_cislo=prac_pom.os_cislo";
            // The limit's own employee and the requested employee can both filter the query. A
            // conflicting pair never gets here because of the early return above.
            if (astr_limit.os_cislo > 0)
            {
                ls_sql += " and pracovnici.os_cislo = " + astr_limit.os_cislo;
            }

            if (adc_oscislo > 0)
            {
                ls_sql += " and pracovnici.os_cislo = " + adc_oscislo;
            }

            // ls_filter is kept separate because the sum query reuses it whenever no single
            // cislo_pom is known.
            string ls_filter;
            ls_filter = "";
            if (astr_limit.cislo_pom != null)
            {
                ls_filter += " and prac_pom.cislo_pom = " + astr_limit.cislo_pom;
            }

            if (!string.IsNullOrEmpty(astr_limit.druh_pom))
            {
                // The comma list becomes OR-ed equality tests after doubling quotes: "A,B" gives
                // (prac_pom.druh_pom_j = 'A' or prac_pom.druh_pom_j = 'B').
                ls_filter += " and (prac_pom.druh_pom_j = '" + astr_limit.druh_pom.Replace("'", "''").Replace(",", "' or prac_pom.druh_pom_j = '") + "')";
            }

            if (!string.IsNullOrEmpty(astr_limit.prac_kat))
            {
                // Same expansion for prac_kat against prac_kateg; an empty or null list adds no
                // filter.
                ls_filter += " and (prac_pom.prac_kateg = '" + astr_limit.prac_kat.Replace("'", "''").Replace(",", "' or prac_pom.prac_kateg = '") + "')";
            }

            // A prac_pom row qualifies if it overlaps the window or has at least one pichacky row
            // dated inside it, so relations that ended earlier but have entries in the window are
            // still included.
            ls_filter += " and (";
            ls_filter += " ( (prac_pom.datum_ukonc is null or prac_pom.datum_ukonc >= " + SqlPrikaz.ValueToString(ldt_od) + ")";
            ls_filter += "   and prac_pom.datum_nastupu <= " + SqlPrikaz.ValueToString(ldt_do.PosledniDen()) + ")";
            ls_filter += " or EXISTS (select * from pichacky where os_cislo=prac_pom.os_cislo and cislo_pom=prac_pom.cislo_pom ";
            ls_filter += "   and datum>=" + SqlPrikaz.ValueToString(ldt_od) + "and datum<=" + SqlPrikaz.ValueToString(ldt_do) + ")";
            ls_filter += " )";

            ls_sql += ls_filter;

            // Rows whose vypl_str is '-1' are excluded; null values are kept.
            ls_sql += " and (vypl_str is null or vypl_str<>'-1') ";

            // The caller's condition is appended as raw SQL inside parentheses, so it can refer to
            // the tables in this query.
            if (!string.IsNullOrEmpty(as_podminka))
            {
                ls_sql += " and (" + as_podminka + ")";
            }

            // Only "O" groups, giving one row per employee with the lowest and highest cislo_pom
            // of their qualifying relations.
            if (astr_limit.limit_na == "O")
            {
                ls_sql += " GROUP BY " + "pracovnici.os_cislo, prijmeni, jmeno, kmen_str";
            }

            // Sorting by os_cislo keeps an employee's rows together, which the li_prev_os check
            // below depends on.
            ls_sql += " ORDER BY pracovnici.os_cislo";

            System.Nullable<short> ll_pom;
            System.Nullable<short> ll_min_pom;
            System.Nullable<short> ll_max_pom;
            ll_pom = null;
            decimal li_prev_os;
            IDataReader li_result = null;
            li_prev_os = 0;

            decimal ll_os_cislo;
            try
            {
                li_result = SqlPrikaz.ExecuteReader(ls_sql, null);
                while (li_result.Read())
                {
                    ll_os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(li_result, "os_cislo", 0);
                    // Kontrola přístupu na office
                    if (Globals.RadkovePrava.OsCislo(ll_os_cislo))
                    {
                        ll_min_pom = AlriDor.Data.GetNullOrData.GetInt16(li_result, 4);
                        ll_max_pom = AlriDor.Data.GetNullOrData.GetInt16(li_result, 5);
                        ll_pom = null;
                        // A single cislo_pom is recorded only when min and max agree. Otherwise it
                        // stays null, and the sum query falls back to ls_filter across all
                        // qualifying relations.
                        if (ll_min_pom == ll_max_pom)
                        {
                            ll_pom = ll_min_pom;
                        }

                        //  spocitat zda je mzda
                        int li_spocitana = 0;

                        // For the current period, the value is the number of organizer rows with
                        // operace 'b' or 'v'. A later period counts as not computed, and an
                        // earlier one always counts as computed.
                        if (ad_obdobi == Globals.AktObdobi)
                        {
                            ParametryPrikazu lstr_param = new ParametryPrikazu();
                            li_spocitana = SqlPrikaz.ExecuteScalar<int>("select count(*) from organizer where os_cislo=" + SqlPrikaz.AddPar(ll_os_cislo, ref lstr_param) + " and obdobi=" + SqlPrikaz.AddPar(ad_obdobi, ref lstr_param) + " and (operace='b' or operace='v')", 0, ref lstr_param);
                        }
                        else if (ad_obdobi > Globals.AktObdobi)
                        {
                            li_spocitana = 0;
                        }
                        else
                        {
                            li_spocitana = 1;
                        }

                        // For "O", only the first row of each employee is used, because li_prev_os
                        // holds the last employee processed and starts at 0. Other kinds produce
                        // entries for every row.
                        if (astr_limit.limit_na != "O" || (astr_limit.limit_na == "O" && li_prev_os != ll_os_cislo))
                        {
                            string kod_jednotka;
                            System.Nullable<decimal> kod_maximalni;
                            System.Nullable<decimal> kod_minimalni;
                            // The four units are tried in a fixed order, and each one with a min
                            // or a max yields its own LimitStav. A limit with only min_hod set
                            // gives a single "hodiny" row.
                            for (int ii = 1; ii <= 4; ii++)
                            {
                                if (ii == 1)
                                {
                                    kod_jednotka = "dny";
                                    kod_minimalni = astr_limit.min_dny;
                                    kod_maximalni = astr_limit.max_dny;
                                }
                                else if (ii == 2)
                                {
                                    kod_jednotka = "hodiny";
                                    kod_minimalni = astr_limit.min_hod;
                                    kod_maximalni = astr_limit.max_hod;
                                }
                                else if (ii == 3)
                                {
                                    kod_jednotka = "částka";
                                    kod_minimalni = astr_limit.min_castka;
                                    kod_maximalni = astr_limit.max_castka;
                                }
                                else
                                {
                                    kod_jednotka = "sazba";
                                    kod_minimalni = astr_limit.min_sazba;
                                    kod_maximalni = astr_limit.max_sazba;
                                }

                                if (kod_minimalni != null || kod_maximalni != null)
                                {
                                    LimitStav lstr_cerp_limit = new LimitStav();
                                    lstr_cerp_limit.jednotka = kod_jednotka;
                                    lstr_cerp_limit.min = kod_minimalni;
                                    lstr_cerp_limit.max = kod_maximalni;
                                    lstr_cerp_limit.id = astr_limit.id;
                                    lstr_cerp_limit.nazev = astr_limit.nazev;
                                    lstr_cerp_limit.systyp = astr_limit.systyp;
                                    lstr_cerp_limit.plati_od = astr_limit.plati_od;
                                    lstr_cerp_limit.plati_do = astr_limit.plati_do;
                                    lstr_cerp_limit.id_podniku = astr_limit.id_podniku;
                                    lstr_cerp_limit.os_cislo = ll_os_cislo;
                                    lstr_cerp_limit.prijmeni = AlriDor.Data.GetNullOrData.GetString(li_result, "prijmeni");
                                    lstr_cerp_limit.jmeno = AlriDor.Data.GetNullOrData.GetString(li_result, "jmeno");
                                    lstr_cerp_limit.kmen_str = AlriDor.Data.GetNullOrData.GetString(li_result, "kmen_str");
                                    lstr_cerp_limit.cislo_pom = ll_pom;
                                    lstr_cerp_limit.spocitanaMzda = li_spocitana > 0;
                                    lstr_cerp_limit.druh_pom = astr_limit.druh_pom;
                                    lstr_cerp_limit.prac_kat = astr_limit.prac_kat;
                                    lstr_cerp_limit.mzd_pol = astr_limit.mzd_pol;
                                    lstr_cerp_limit.limit_na = astr_limit.limit_na;
                                    lstr_cerp_limit.limit_obd = astr_limit.limit_obd;

                                    // Rows are gathered first and summed after the employee reader
                                    // is closed, so only one reader is open at a time.
                                    lds_temp.Add(lstr_cerp_limit);
                                }
                            }

                            li_prev_os = ll_os_cislo;
                        }
                    }
                }
            }
            finally
            {
                if (li_result != null)
                {
                    li_result.Close();
                    li_result.Dispose();
                }
            }

            String ls_jednotka;

            // Second pass: each gathered row gets its sum and its pass or fail state.
            foreach (LimitStav lstr_cerp_limit in lds_temp)
            {
                bool lb_prekroceno = false;
                System.Nullable<decimal> ld_temp;
                ll_os_cislo = lstr_cerp_limit.os_cislo;
                ll_pom = lstr_cerp_limit.cislo_pom;
                lstr_cerp_limit.nesplnen = false;

                //  zjistit jestli je limit k danemu datu
                if (lstr_cerp_limit.limit_obd == 1)
                {
                    ldt_od = ad_obdobi;
                    ldt_do = ad_obdobi;
                }
                else
                {
                    //  urceni porovnavaciho obdobi 
                    ldt_od = lstr_cerp_limit.plati_od;
                    ldt_do = ldt_od.AddMonths(lstr_cerp_limit.limit_obd - 1);

                    while (ldt_do < ad_obdobi)
                    {
                        ldt_od = ldt_do.AddMonths(1);
                        ldt_do = ldt_od.AddMonths(lstr_cerp_limit.limit_obd - 1);
                    }

                    lstr_cerp_limit.splnit_do = ldt_do;
                }

                // With no computed pay, cerpano stays null, no check runs and the row is still
                // reported as not failed.
                if (!lstr_cerp_limit.spocitanaMzda)
                {
                    //  obdobi není spoctena mzda
                    lstr_cerp_limit.cerpano = null;
                }
                else
                {
                    ls_jednotka = lstr_cerp_limit.jednotka;
                    // The unit text names the summed pichacky column. Only "částka" needs mapping,
                    // to castka; the other three units are used as they are.
                    if (ls_jednotka == "částka")
                    {
                        ls_jednotka = "castka";
                    }

                    ls_sql = "SELECT sum(pichacky." + ls_jednotka + ") ";
                    ls_sql += ", min(pichacky.cislo_pom), max(pichacky.cislo_pom) ";

                    ls_sql += " FROM pichacky, prac_pom ";
                    ls_sql += " WHERE pichacky.os_cislo=prac_pom.os_cislo and pichacky.cislo_pom=prac_pom.cislo_pom ";
                    ls_sql += " and pichacky.id_podniku = " + lstr_cerp_limit.id_podniku;
                    ls_sql += " and pichacky.os_cislo = " + ll_os_cislo;

                    // A known cislo_pom narrows the sum to that relation. Otherwise the prac_pom
                    // filters from the employee query are reused, which is why prac_pom is joined
                    // here too.
                    if (ll_pom != null)
                    {
                        ls_sql += " and pichacky.cislo_pom = " + ll_pom;
                    }
                    else
                    {
                        ls_sql += ls_filter;
                    }

                    ls_sql += " and pichacky." + ls_jednotka + " is not NULL";
                    // Turning "|" into "," makes mzd_pol a valid IN list, whether it still uses
                    // "|" or holds the comma list produced by expansion.
                    ls_sql += " and pichacky.kod IN (" + lstr_cerp_limit.mzd_pol.Replace("|", ",") + ")";
                    // The two dates are equal when limit_obd is 1, and then only entries dated
                    // exactly on the period are summed.
                    if (ldt_od == ldt_do)
                    {
                        ls_sql += " and pichacky.datum = " + SqlPrikaz.ValueToString(ad_obdobi);
                    }
                    else
                    {
                        ls_sql += " and pichacky.datum >= " + SqlPrikaz.ValueToString(ldt_od) + " and pichacky.datum <= " + SqlPrikaz.ValueToString(ldt_do);
                    }

                    IDataReader li_result_limit = null;
                    try
                    {
                        li_result_limit = SqlPrikaz.ExecuteReader(ls_sql, null);
                        if (li_result_limit.Read())
                        {

                            // A null sum, meaning no matching entries, is read as 0, so a set min
                            // then fails instead of being skipped.
                            lstr_cerp_limit.cerpano = AlriDor.Data.GetNullOrData.GetDecimal(li_result_limit, 0, 0);

                            // For "O", the row's cislo_pom is set afterwards when every summed
                            // entry belongs to one employment relation.
                            if (lstr_cerp_limit.limit_na == "O")
                            {
                                System.Nullable<int> ll_min;
                                System.Nullable<int> ll_max;
                                ll_min_pom = AlriDor.Data.GetNullOrData.GetInt16(li_result_limit, 1);
                                ll_max_pom = AlriDor.Data.GetNullOrData.GetInt16(li_result_limit, 2);
                                ll_min = ll_min_pom;
                                ll_max = ll_max_pom;
                                if (ll_min == ll_max)
                                {
                                    lstr_cerp_limit.cislo_pom = ll_min_pom;
                                }
                            }

                            //  vypocitat nesplneni o od data
                            if (ad_obdobi == ldt_do)
                            {

                                ld_temp = lstr_cerp_limit.min;

                                if (ld_temp != null)
                                {
                                    if (lstr_cerp_limit.cerpano < lstr_cerp_limit.min)
                                    {
                                        lstr_cerp_limit.nesplnen = true;
                                        lb_prekroceno = true;
                                        lb_ok = false;
                                        // Only the first failure's text is kept in as_message;
                                        // later failures only update the flags.
                                        if (string.IsNullOrEmpty(as_message))
                                        {
                                            as_message = as_message + "Nesplněn limit \"" + lstr_cerp_limit.nazev + "\" (id=" + lstr_cerp_limit.id + "): pro os.č." + ll_os_cislo + " min=" + lstr_cerp_limit.min + " čerpáno=" + lstr_cerp_limit.cerpano + " " + lstr_cerp_limit.jednotka;
                                        }
                                    }
                                }
                            }

                            ld_temp = lstr_cerp_limit.max;
                            if (ld_temp != null)
                            {
                                // Comparing with a null max gives false, but the null case is
                                // already excluded by the check above.
                                if (lstr_cerp_limit.cerpano > lstr_cerp_limit.max)
                                {
                                    lstr_cerp_limit.nesplnen = true;
                                    lb_prekroceno = true;
                                    lb_ok = false;
                                    if (string.IsNullOrEmpty(as_message))
                                    {
                                        as_message = as_message + "Překročen limit \"" + lstr_cerp_limit.nazev + "\" (id=" + lstr_cerp_limit.id + "): pro os.č." + ll_os_cislo + " max=" + lstr_cerp_limit.max + " čerpáno=" + lstr_cerp_limit.cerpano + " " + lstr_cerp_limit.jednotka;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (li_result_limit != null)
                        {
                            li_result_limit.Close();
                            li_result_limit.Dispose();
                        }
                    }
                }

                // With jen_prekrocene, only rows that failed a check are added. Rows without
                // computed pay are then always left out.
                if (!ab_jen_prekrocene || (ab_jen_prekrocene && lb_prekroceno))
                {
                    ads_cerpani.Add(lstr_cerp_limit);
                }
            }

            return lb_ok;
        }

        /// <summary>
        /// Returns its input unchanged when it has no ":". Otherwise it splits the text into tokens
        /// separated by "|", spaces, parentheses or "*", turns each "from:to" token into a between
        /// clause and the plain tokens into one IN clause, and returns the matching ciselnik codes
        /// in ascending order, joined by commas.
        /// </summary>
        private string of_kody_expand(string as_kody)
        {
            string ls_kody;
            ls_kody = "";
            int i1;
            string ls_temp;
            string ls_sql;
            string ls_od, ls_do;
            IDataReader liDR_Result;

            if (as_kody.Contains(":"))
            {
                ls_sql = null;
                ls_temp = as_kody;

                if (ls_temp != null && ls_temp.Length > 0)
                {
                    // The character class excludes "(", ")", "*", "|" and whitespace, so a token
                    // such as "100:102" is matched whole, colon included.
                    Regex expression = new Regex(@"([^\(*\s\|*\s)])+(?=(\||\b))", RegexOptions.IgnoreCase);

                    foreach (Match match in expression.Matches(ls_temp))
                    {
                        if (match.Value.Contains(":"))
                        {
                            i1 = match.Value.IndexOf(":");
                            // A token that starts with ":" has no lower bound and adds no clause.
                            if (i1 != 0)
                            {
                                ls_od = match.Value.Substring(0, i1);
                                ls_do = match.Value.Substring(i1 + 1, match.Value.Length - (i1 + 1));

                                if (!string.IsNullOrEmpty(ls_sql))
                                {
                                    ls_sql = " or " + ls_sql;
                                }

                                // Range clauses are put in front so that an open "kod in (" list
                                // always stays at the end. For "150|100:102", this gives " kod
                                // between 100 and 102 or  kod in (150" before the closing bracket
                                // is added.
                                ls_sql = " kod between " + ls_od + " and " + ls_do + ls_sql;
                            }
                        }
                        else
                        {
                            // The first plain code opens the IN list; every later one is appended
                            // after a comma inside it.
                            if (ls_sql == null || !ls_sql.Contains(" kod in "))
                            {
                                if (!string.IsNullOrEmpty(ls_sql))
                                {
                                    ls_sql = ls_sql + " or ";
                                }

                                ls_sql = ls_sql + " kod in (";
                            }
                            else
                            {
                                ls_sql = ls_sql + ",";
                            }

                            ls_sql = ls_sql + match.Value;
                        }

                    }

                    // The IN list is left open while tokens are collected and closed only once,
                    // here.
                    if (ls_sql.Contains(" kod in "))
                    {
                        ls_sql = ls_sql + ")";
                    }

                    // The result keeps only codes that exist in ciselnik. With "100:102|150", it
                    // returns those of 100, 101, 102 and 150 that are present.
                    ls_sql = "SELECT kod FROM ciselnik WHERE " + ls_sql + " ORDER BY kod";

                    ls_temp = "";
                    liDR_Result = null;
                    try
                    {
                        liDR_Result = SqlPrikaz.ExecuteReader(ls_sql, null);
                        while (liDR_Result.Read())
                        {
                            if (!string.IsNullOrEmpty(ls_temp))
                            {
                                ls_temp = ls_temp + ",";
                            }

                            // Codes are read as Int16 and joined with commas, so the output uses a
                            // different separator from the "|" of the input.
                            ls_temp = ls_temp + AlriDor.Data.GetNullOrData.GetInt16(liDR_Result, "kod").ToString();
                        }
                    }
                    finally
                    {
                        if (liDR_Result != null)
                        {
                            liDR_Result.Close();
                            liDR_Result.Dispose();
                        }
                    }

                    ls_kody = ls_temp;
                }
            }
            else
            {
                ls_kody = as_kody;
            }

            return ls_kody;
        }

        /// <summary>
        /// One limity row as this class uses it. A null min or max means no bound for that unit,
        /// and mzd_pol may hold the expanded comma list once of_load_limits has run.
        /// </summary>
        public class Limit
        {
            public int id { get; set; }
            public System.Nullable<short> systyp { get; set; }
            public string nazev { get; set; }
            public System.DateTime plati_od { get; set; }
            public System.Nullable<System.DateTime> plati_do { get; set; }
            public int id_podniku { get; set; }
            public decimal os_cislo { get; set; }
            public System.Nullable<short> cislo_pom { get; set; }
            public string druh_pom { get; set; }
            public string prac_kat { get; set; }
            public string mzd_pol { get; set; }
            public string limit_na { get; set; }
            public short limit_obd { get; set; }
            public System.Nullable<decimal> min_dny { get; set; }
            public System.Nullable<decimal> min_hod { get; set; }
            public System.Nullable<decimal> min_castka { get; set; }
            public System.Nullable<decimal> max_dny { get; set; }
            public System.Nullable<decimal> max_hod { get; set; }
            public System.Nullable<decimal> max_castka { get; set; }
            public System.Nullable<decimal> min_sazba { get; set; }
            public System.Nullable<decimal> max_sazba { get; set; }
        }

        /// <summary>
        /// One report row for a limit, employee and unit, filled by of_check_limit. cerpano is null
        /// when pay was not computed for the period.
        /// </summary>
        public class LimitStav
        {

            public int id { get; set; }
            public System.Nullable<short> systyp { get; set; }
            public string nazev { get; set; }
            public System.DateTime plati_od { get; set; }
            public System.Nullable<System.DateTime> plati_do { get; set; }
            public int id_podniku { get; set; }
            public decimal os_cislo { get; set; }
            public System.Nullable<short> cislo_pom { get; set; }
            public string druh_pom { get; set; }
            public string prac_kat { get; set; }
            public string mzd_pol { get; set; }
            public string limit_na { get; set; }
            public short limit_obd { get; set; }

            public string prijmeni { get; set; }
            public string jmeno { get; set; }
            public string kmen_str { get; set; }
            public string jednotka { get; set; }
            public System.Nullable<decimal> min { get; set; }
            public System.Nullable<decimal> max { get; set; }
            public System.Nullable<decimal> cerpano { get; set; }

            /// <summary>
            /// Distance still missing to reach min, never below 0: min 10 with cerpano 4 gives 6,
            /// and cerpano 12 gives 0. Null when there is no min, and 0 when cerpano is null.
            /// </summary>
            public System.Nullable<decimal> zbyva_do_min
            {
                get
                {
                    System.Nullable<decimal> res;
                    if (min == null)
                    {
                        res = null;
                        return res;
                    }

                    res = min - cerpano;
                    if (res == null || res <= 0)
                    {
                        return 0;
                    }
                    else
                    {
                        res = min - cerpano;
                    }

                    return res;
                }
            }
            /// <summary>
            /// Room left under max, never below 0: max 8 with cerpano 5 gives 3, and cerpano 9
            /// gives 0. Null when there is no max, and 0 when cerpano is null.
            /// </summary>
            public System.Nullable<decimal> zbyva_do_max
            {
                get
                {
                    System.Nullable<decimal> res;
                    if (max == null)
                    {
                        res = null;
                        return res;
                    }

                    res = max - cerpano;
                    if (res == null || res <= 0)
                    {
                        return 0;
                    }
                    else
                    {
                        res = max - cerpano;
                    }

                    return res;
                }
            }
            /// <summary>
            /// Compares cerpano with both bounds each time it is read: with min 5 and max 10,
            /// cerpano 7 gives true. A null cerpano fails any bound that is set, because
            /// comparisons with null are false.
            /// </summary>
            public bool splneno
            {
                get
                {
                    if (min != null && !(cerpano >= min))
                    {
                        return false;
                    }

                    if (max != null)
                    {
                        return cerpano <= max;
                    }

                    return true;
                }
            }

            /// <summary>
            /// Set by of_check_limit. It can differ from splneno because the min is checked there
            /// only at the end of a window.
            /// </summary>
            public bool nesplnen { get; set; }
            /// <summary>
            /// Last month of the current multi-month window; left null when limit_obd is 1.
            /// </summary>
            public System.Nullable<System.DateTime> splnit_do { get; set; }
            /// <summary>
            /// Taken from the organizer count or from how the period compares with
            /// Globals.AktObdobi. When false, no sum is computed for the row.
            /// </summary>
            public bool spocitanaMzda { get; internal set; }
        }

    }
}
