/*
 * Builds the data for a single HR workflow request so it can be shown and edited, and stores the
 * allowance lists that go with it. Retrieve creates a wide DataTable and, for a non-zero request
 * id, fills one row. The row takes its header from the workflow tables, then personal or
 * employment-relation values that depend on the request type, then the proposed values kept in
 * workfl_hodnoty, each with a display text looked up in code lists. Alongside the proposed values
 * it stores the previous ones in the _old columns. The static helpers keep allowance lists in the
 * web cache under a key built from the current user, save them as JSON into the workflow values,
 * and then clear that user's cache entries.
 */
using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Caching;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Metoda používána jako ObjectDataSource
        /// </summary>
        /// <param name="id_pozadavku">id pozadavku</param>
        /// <returns>DataTable se seznamem připravených změn v evidenci (při založení nového id_pozadavku=0)</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Retrieve(int id_pozadavku)
        {
            // Retrieve reassigns the _stav field on every call, and the status column below is
            // rendered through it, so the status text always matches the request being read.
            _stav = new WorkflowStavy(id_pozadavku);

            // Holds the default DateTime and is passed by ref to several workfl_hodnoty getters,
            // so whatever one call leaves in it is what the next call receives.
            DateTime DtmBezCasu = new DateTime();
            // Defines the full schema before any data is read, so a new request (id 0) still gets
            // every column the bound form expects. Any key later copied from the helper
            // dictionaries or hashtables must name a column here, because assigning to an unknown
            // column through the DataRow indexer throws.
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(System.Int32));
            dt.Columns.Add("os_cislo", typeof(System.Decimal));
            dt.Columns.Add("jmeno", typeof(System.String));
            dt.Columns.Add("typ", typeof(System.String));
            dt.Columns.Add("agenda", typeof(System.String));
            dt.Columns.Add("verze", typeof(System.String));
            dt.Columns.Add("vyridit_do", typeof(System.DateTime));
            dt.Columns.Add("datum", typeof(System.DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(System.String));
            dt.Columns.Add("vyriz_uzivatel", typeof(System.String));
            dt.Columns.Add("vyriz_datum", typeof(System.DateTime));
            dt.Columns.Add("cislo_pom", typeof(System.Int16));
            dt.Columns.Add("cislo_pom_t", typeof(System.String));
            dt.Columns.Add("titul", typeof(System.String));
            dt.Columns.Add("k_jmeno", typeof(System.String)); // jmena
            dt.Columns.Add("prijmeni", typeof(System.String));
            dt.Columns.Add("rodne_jmeno", typeof(System.String));
            dt.Columns.Add("titul_za", typeof(System.String));
            dt.Columns.Add("rodne_cislo", typeof(System.String));
            dt.Columns.Add("misto_narozeni", typeof(System.String));
            dt.Columns.Add("rodin_stav", typeof(System.String));
            dt.Columns.Add("deti_pro_duch", typeof(System.Int16));
            dt.Columns.Add("st_prisl", typeof(System.String)); // priznak
            dt.Columns.Add("tr_ulice", typeof(System.String)); // adresy
            dt.Columns.Add("tr_cislo", typeof(System.String));
            dt.Columns.Add("misto_trv", typeof(System.String));
            dt.Columns.Add("psc_trv", typeof(System.String));
            dt.Columns.Add("kmen_str", typeof(System.String));
            dt.Columns.Add("datum_nastupu", typeof(System.DateTime));
            dt.Columns.Add("plati_od", typeof(System.DateTime));
            dt.Columns.Add("stat_nar", typeof(System.String));
            dt.Columns.Add("stat_adr", typeof(System.String));
            dt.Columns.Add("trv_postcode", typeof(System.String));
            dt.Columns.Add("pr_ulice", typeof(System.String));
            dt.Columns.Add("pr_cislo", typeof(System.String));
            dt.Columns.Add("misto_prech", typeof(System.String));
            dt.Columns.Add("prech_stat_adr", typeof(System.String)); // adresy
            dt.Columns.Add("psc_prech", typeof(System.String));
            dt.Columns.Add("prech_postcode", typeof(System.String));
            dt.Columns.Add("vsechna_prij", typeof(System.String));
            dt.Columns.Add("cislo_op", typeof(System.String));
            dt.Columns.Add("cislo_pasu", typeof(System.String));
            dt.Columns.Add("c_pov_pobytu", typeof(System.String));
            dt.Columns.Add("vydal_povol_pobyt", typeof(System.String));
            dt.Columns.Add("telefon", typeof(System.String));
            dt.Columns.Add("email", typeof(System.String));
            dt.Columns.Add("cislo_uctu", typeof(System.String)); // bankovni ucet
            dt.Columns.Add("kod_banky", typeof(System.String));
            dt.Columns.Add("vzd_stupen", typeof(System.String)); // vzdelani
            dt.Columns.Add("vzd_obor", typeof(System.String));
            dt.Columns.Add("rp", typeof(System.String));
            dt.Columns.Add("exekuce", typeof(System.String));
            dt.Columns.Add("zdrav_poj", typeof(System.Int16));
            dt.Columns.Add("inv_stupen", typeof(System.String));
            dt.Columns.Add("inv_od", typeof(System.DateTime));
            dt.Columns.Add("postizeni", typeof(System.String));
            dt.Columns.Add("iban", typeof(System.String));
            dt.Columns.Add("swift", typeof(System.String));
            dt.Columns.Add("rodin_stav_t", typeof(System.String));
            dt.Columns.Add("st_prisl_t", typeof(System.String));
            dt.Columns.Add("kmen_str_t", typeof(System.String));
            dt.Columns.Add("id_pracmist", typeof(System.String)); // pom
            dt.Columns.Add("primy_nadrizeny", typeof(System.Decimal));
            dt.Columns.Add("prac_str", typeof(System.String));
            dt.Columns.Add("kmen_str_p", typeof(System.String));
            dt.Columns.Add("divize", typeof(System.Int32));
            dt.Columns.Add("skup_str", typeof(System.Int32));
            dt.Columns.Add("druh_pom_j", typeof(System.String));
            dt.Columns.Add("skup_prac", typeof(System.String));
            dt.Columns.Add("misto_vykonu", typeof(System.String));
            dt.Columns.Add("typ_tt", typeof(System.Int16));
            dt.Columns.Add("typ_mzdy", typeof(System.Int16));
            dt.Columns.Add("trida", typeof(System.Int16));
            dt.Columns.Add("mzd_stup", typeof(System.Int16));
            dt.Columns.Add("tarif", typeof(System.Decimal));
            dt.Columns.Add("pp_datum_nastupu", typeof(System.DateTime));
            dt.Columns.Add("prac_kateg", typeof(System.Int16));
            dt.Columns.Add("typ_kal", typeof(System.Int16));
            dt.Columns.Add("smena", typeof(System.Int16));
            dt.Columns.Add("hod_uvazek", typeof(System.Decimal));
            dt.Columns.Add("zak_uvazek", typeof(System.Decimal));
            dt.Columns.Add("smluv_pom_uv", typeof(System.Decimal));
            dt.Columns.Add("doba_uvazku", typeof(System.String));
            dt.Columns.Add("zk_doba", typeof(System.DateTime));
            dt.Columns.Add("jkz", typeof(System.Int32));
            dt.Columns.Add("duvod_nastupu", typeof(System.String));
            dt.Columns.Add("datum_skut_nast", typeof(System.DateTime));
            dt.Columns.Add("datum_ukonc", typeof(System.DateTime));
            dt.Columns.Add("os_hodn", typeof(System.Decimal));
            dt.Columns.Add("prem_cast", typeof(System.Decimal));
            dt.Columns.Add("typ_premii", typeof(int));
            dt.Columns.Add("pripl_vedeni", typeof(System.Decimal));
            dt.Columns.Add("pripl_zvlastni", typeof(System.Decimal));
            dt.Columns.Add("id_pracmist_t", typeof(System.String));  // textace pom
            dt.Columns.Add("primy_nadrizeny_t", typeof(System.String));
            dt.Columns.Add("vzd_obor_t", typeof(System.String));
            dt.Columns.Add("prac_str_t", typeof(System.String));
            dt.Columns.Add("kmen_str_p_t", typeof(System.String));
            dt.Columns.Add("divize_t", typeof(System.String));
            dt.Columns.Add("skup_str_t", typeof(System.String));
            dt.Columns.Add("druh_pom_j_t", typeof(System.String));
            dt.Columns.Add("misto_vykonu_t", typeof(System.String));
            dt.Columns.Add("typ_mzdy_t", typeof(System.String));
            dt.Columns.Add("prac_kateg_t", typeof(System.String));
            dt.Columns.Add("typ_kal_t", typeof(System.String));
            dt.Columns.Add("skup_prac_t", typeof(System.String));
            dt.Columns.Add("smena_t", typeof(System.String));
            dt.Columns.Add("doba_uvazku_t", typeof(System.String));
            dt.Columns.Add("jkz_t", typeof(System.String));
            dt.Columns.Add("duvod_nastupu_t", typeof(System.String));
            dt.Columns.Add("typ_premii_t", typeof(System.String));
            dt.Columns.Add("rp_t", typeof(System.String)); // ne z workfl, jen textace
            // stare hodnoty ; nutno s _old
            dt.Columns.Add("id_pracmist_old", typeof(System.String));
            dt.Columns.Add("primy_nadrizeny_old", typeof(System.String));
            dt.Columns.Add("prac_str_old", typeof(System.String));
            dt.Columns.Add("kmen_str_p_old", typeof(System.String));
            dt.Columns.Add("divize_old", typeof(System.String));
            dt.Columns.Add("skup_str_old", typeof(System.String));
            dt.Columns.Add("druh_pom_j_old", typeof(System.String));
            dt.Columns.Add("misto_vykonu_old", typeof(System.String));
            dt.Columns.Add("typ_tt_old", typeof(System.Int16));
            dt.Columns.Add("typ_mzdy_old", typeof(System.String));
            dt.Columns.Add("trida_old", typeof(System.String));
            dt.Columns.Add("mzd_stup_old", typeof(System.String));
            dt.Columns.Add("tarif_old", typeof(System.String));
            dt.Columns.Add("pp_datum_nastupu_old", typeof(System.String));
            dt.Columns.Add("prac_kateg_old", typeof(System.String));
            dt.Columns.Add("typ_kal_old", typeof(System.String));
            dt.Columns.Add("skup_prac_old", typeof(System.String));
            dt.Columns.Add("smena_old", typeof(System.String));
            dt.Columns.Add("hod_uvazek_old", typeof(System.String));
            dt.Columns.Add("zak_uvazek_old", typeof(System.String));
            dt.Columns.Add("smluv_pom_uv_old", typeof(System.String));
            dt.Columns.Add("doba_uvazku_old", typeof(System.String));
            dt.Columns.Add("zk_doba_old", typeof(System.String));
            dt.Columns.Add("jkz_old", typeof(System.String));
            dt.Columns.Add("duvod_nastupu_old", typeof(System.String));
            dt.Columns.Add("datum_skut_nast_old", typeof(System.String));
            dt.Columns.Add("datum_ukonc_old", typeof(System.String));
            dt.Columns.Add("os_hodn_old", typeof(System.Decimal));
            dt.Columns.Add("prem_cast_old", typeof(System.Decimal));
            dt.Columns.Add("typ_premii_old", typeof(System.String));
            dt.Columns.Add("pripl_vedeni_old", typeof(System.Decimal));
            dt.Columns.Add("pripl_zvlastni_old", typeof(System.Decimal));
            
            // These k_ prefixed previous-value columns carry real types (Int16, Decimal, DateTime)
            // and are filled by the same key + "_old" loop as the string columns above. The smena
            // text further down reads k_typ_kal_old back as a number.
            dt.Columns.Add("k_id_pracmist_old", typeof(System.String));
            dt.Columns.Add("k_primy_nadrizeny_old", typeof(System.Decimal));
            dt.Columns.Add("k_prac_str_old", typeof(System.String));
            dt.Columns.Add("k_kmen_str_p_old", typeof(System.String));
            dt.Columns.Add("k_divize_old", typeof(System.String));
            dt.Columns.Add("k_skup_str_old", typeof(System.String));
            dt.Columns.Add("k_druh_pom_j_old", typeof(System.String));
            dt.Columns.Add("k_misto_vykonu_old", typeof(System.String));
            dt.Columns.Add("k_typ_tt_old", typeof(System.Int16));
            dt.Columns.Add("k_typ_mzdy_old", typeof(System.Int16));
            dt.Columns.Add("k_trida_old", typeof(System.Int16));
            dt.Columns.Add("k_mzd_stup_old", typeof(System.Int16));
            dt.Columns.Add("k_tarif_old", typeof(System.Decimal));
            dt.Columns.Add("k_pp_datum_nastupu_old", typeof(System.DateTime));
            dt.Columns.Add("k_prac_kateg_old", typeof(System.Int16));
            dt.Columns.Add("k_typ_kal_old", typeof(System.Int16));
            dt.Columns.Add("k_skup_prac_old", typeof(System.String));
            dt.Columns.Add("k_smena_old", typeof(System.Int16));
            dt.Columns.Add("k_hod_uvazek_old", typeof(System.Decimal));
            dt.Columns.Add("k_zak_uvazek_old", typeof(System.Decimal));
            dt.Columns.Add("k_smluv_pom_uv_old", typeof(System.Decimal));
            dt.Columns.Add("k_doba_uvazku_old", typeof(System.String));
            dt.Columns.Add("k_zk_doba_old", typeof(System.DateTime));
            dt.Columns.Add("k_jkz_old", typeof(System.Int32));
            dt.Columns.Add("k_duvod_nastupu_old", typeof(System.String));
            dt.Columns.Add("k_datum_skut_nast_old", typeof(System.DateTime));
            dt.Columns.Add("k_datum_ukonc_old", typeof(System.DateTime));
            dt.Columns.Add("k_os_hodn_old", typeof(System.Decimal));
            dt.Columns.Add("k_prem_cast_old", typeof(System.Decimal ));
            dt.Columns.Add("k_typ_premii_old", typeof(System.Int32));
            dt.Columns.Add("k_pripl_vedeni_old", typeof(System.Decimal));
            dt.Columns.Add("k_pripl_zvlastni_old", typeof(System.Decimal));

            // Zero means a request that has not been created yet; the method then returns the
            // schema with no rows.
            if (id_pozadavku != 0)
            {
                // hlavicka
                string cmdTxt = "SELECT workfl_hl.id_poz, os_cislo, typ, workfl_hl.agenda, verze, "
                  + " workfl_body.datum, "
                  + " workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze "
                  + " FROM workfl_hl, workfl_body, workfl_proc "
                  + " WHERE (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) "
                  + " AND workfl_hl.id_poz=workfl_body.id_poz "
                  + " AND workfl_hl.id_poz=workfl_proc.id_poz AND (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) "
                  + " AND workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
                // Declared outside the try so the finally block can close the reader, which is
                // still null if ExecuteReader itself fails.
                IDataReader rd = null;
                try
                {
                    rd = SqlPrikaz.ExecuteReader(cmdTxt);
                    // Only the first row of the three-table join is used; further matching rows
                    // are ignored, and no row at all leaves the table empty.
                    if (rd.Read()) {
                        // Reader column order follows the SELECT list: 0 id_poz, 1 os_cislo, 2
                        // typ, 3 agenda, 4 verze, 5 workfl_body.datum, 6 workfl_proc.stav, 7
                        // workfl_proc.datum, 8 zapsal, 9 vyridit_do, 10 faze.
                        decimal cislo_os = (decimal)GetNullOrData.GetDecimal(rd, 1); // je povinne
                        DataRow newRow = dt.Rows.Add();

                        int id = (int)GetNullOrData.GetInt32(rd, 0);
                        newRow["id_poz"] = id;
                        newRow["os_cislo"] = cislo_os;
                        newRow["jmeno"] = Pracovnik.PrijmeniJmeno(cislo_os);
                        // A null type becomes an empty string, which does not equal "nastupzam"
                        // and therefore takes the employment-relation branch below.
                        string typ_poz = GetNullOrData.GetString(rd, 2, "");
                        newRow["typ"] = typ_poz;
                        newRow["agenda"] = GetNullOrData.GetDbString(rd, 3);
                        newRow["verze"] = GetNullOrData.GetDbInt32(rd, 4);
                        // The datum column comes from workfl_body, while the processing date from
                        // workfl_proc (index 7) goes into vyriz_datum.
                        newRow["datum"] = GetNullOrData.GetDbDateTime(rd, 5);
                        int faze = (int)GetNullOrData.GetInt32(rd, 10);
                        newRow["faze"] = faze;
                        // The status code and the phase are turned into display text together, so
                        // the same code can read differently in different phases.
                        newRow["stav"] = _stav.GetStavText(GetNullOrData.GetString(rd, 6), faze);
                        newRow["vyriz_datum"] = GetNullOrData.GetDbDateTime(rd, 7);
                        // The zapsal value from workfl_proc is the personal number of whoever
                        // processed the request, shown here as that person's name.
                        newRow["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno((GetNullOrData.GetDecimal(rd, 8)).Value);
                        newRow["vyridit_do"] = GetNullOrData.GetDbDateTime(rd, 9);
                        // Set before the type branch, so the new-employee data copied below can
                        // still replace it.
                        newRow["exekuce"] = "0";

                        // These dates and plati_od are read for every request type; plati_od is
                        // also used below as the reference date for current relation values.
                        newRow["datum_skut_nast"] = workfl_hodnoty.GetDbDateTime(id, "datum_skut_nast");
                        newRow["datum_ukonc"] = workfl_hodnoty.GetDbDateTime(id, "datum_ukonc");
                        DateTime? plati_od = workfl_hodnoty.GetDateTimeN(id, "plati_od");
                        // A null nullable DateTime is written as DBNull.Value, because a DataRow
                        // column does not accept a plain null.
                        newRow["plati_od"] = plati_od == null ? DBNull.Value : (object)plati_od;

                        // Previously stored old values are loaded here but used only in the
                        // employment-relation branch; a null result means none were stored.
                        Hashtable old_values = getPomOldValues(id);


                        // A new-employee request copies the whole proposed employee record at
                        // once, converting null entries to DBNull.
                        if (typ_poz == "nastupzam")
                        {
                            Dictionary<string, object> newData = getZamValues(id);
                            foreach (string key in newData.Keys)
                                newRow[key] = newData[key] == null ? DBNull.Value : newData[key];
                        }
                        else
                        {
                            // pom
                            cislo_os = workfl_hodnoty.GetDecimal(id, "os_cislo", ref DtmBezCasu);
                            // The personal number and relation number stored in the workflow
                            // values win over the header's os_cislo, which is overwritten a few
                            // lines below.
                            short cislo_pom = workfl_hodnoty.GetInt16(id, "cislo_pom", ref DtmBezCasu);
                            // Looks up the name of the workplace that belongs to this employee's
                            // relation, to build a combined label.
                            string prac_mist_naz = "SELECT m.naz_pracmist FROM prac_pom p, prac_mist m WHERE m.id_pracmist = p.id_pracmist AND p.os_cislo = " + SqlPrikaz.ValueToString(cislo_os) + " AND p.cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom);

                            // The label is the relation number, " - ", then the workplace name, so
                            // relation 2 at a workplace named Sklad gives "2 - Sklad".
                            newRow["cislo_pom_t"] = cislo_pom.ToString() + " - " + SqlPrikaz.ExecuteScalarString(prac_mist_naz);
                            newRow["cislo_pom"] = cislo_pom;
                            newRow["os_cislo"] = cislo_os;
                            newRow["jmeno"] = Pracovnik.PrijmeniJmeno(cislo_os);
                            // Current personal data of the employee fills the personal columns so
                            // the form shows what is on record now.
                            Hashtable cv = getZamCurrentValues(cislo_os);// jmeno, prijmeni, titul jsou jen pro texty
                            foreach (object key in cv.Keys)
                            {
                                // "pomery" and "cislo_pom" are skipped because they do not name
                                // writable columns here, and cislo_pom was already set from the
                                // request. Keys are cast to string, so any non-string key would
                                // throw.
                                if ((string)key != "pomery" && (string)key != "cislo_pom")
                                    newRow[key.ToString()] = cv[key] == null ? DBNull.Value : cv[key];
                            }

                            // Stored old values take precedence; only when none were stored are
                            // the current relation values read live, as of plati_od.
                            Hashtable cpv = old_values ?? getPomCurrentValues(cislo_os, cislo_pom, plati_od);
                            foreach (object key in cpv.Keys)
                                newRow[key.ToString() + "_old"] = cpv[key] == null ? DBNull.Value : (cpv[key] is DateTime ? ((DateTime)cpv[key]).ToShortDateString() : cpv[key]);

                            // In a relation change these flags are forced to "0"; a new-employee
                            // request gets them from its copied data instead.
                            newRow["rp"] = "0";
                            newRow["postizeni"] = "0";
                        }

                        // From here on, both request types are handled the same way. Values
                        // proposed in the workflow replace anything the branch above put in these
                        // columns, but a conditional block that finds no value leaves the earlier
                        // content untouched.
                        int? id_pracmist = workfl_hodnoty.GetInt32N(id, "id_pracmist", ref DtmBezCasu);
                        if (id_pracmist.HasValue)
                        {
                            newRow["id_pracmist"] = id_pracmist;
                            // Each coded value is paired with a _t column holding its readable
                            // name, looked up in the matching code list.
                            newRow["id_pracmist_t"] = AlriDor.PracovniMista.PracMisto.CelyNazev(id_pracmist.Value);
                        }
                        var pnad = workfl_hodnoty.GetDecimalN(id, "primy_nadrizeny");
                        if (pnad.HasValue)
                        {
                            newRow["primy_nadrizeny"] = pnad;
                            // The direct superior's number is turned into a "surname name" display
                            // string.
                            newRow["primy_nadrizeny_t"] = Pracovnik.CeleJmeno(pnad.Value, "{prijmeni} {jmeno}", true, 5d);
                        }

                        // strediska
                        string prac_str = workfl_hodnoty.GetString(id, "prac_str");
                        // Empty strings are treated like missing values, so neither the code nor
                        // its text is written.
                        if (!string.IsNullOrEmpty(prac_str))
                        {
                            newRow["prac_str"] = prac_str;
                            newRow["prac_str_t"] = Ciselniky.CisStredisko.CelyNazev(prac_str);
                        }
                        string kmen_str_p = workfl_hodnoty.GetString(id, "kmen_str_p");
                        if (!string.IsNullOrEmpty(kmen_str_p))
                        {
                            newRow["kmen_str_p"] = kmen_str_p;
                            newRow["kmen_str_p_t"] = Ciselniky.CisStredisko.CelyNazev(kmen_str_p);
                        }
                        var divize = workfl_hodnoty.GetInt32N(id, "divize");
                        if (divize.HasValue)
                        {
                            newRow["divize"] = divize;
                            newRow["divize_t"] = Ciselniky.CisDivize.CelyNazev(divize.Value);
                        }
                        var skup_str = workfl_hodnoty.GetInt32N(id, "skup_str");
                        if (skup_str.HasValue)
                        {
                            newRow["skup_str"] = skup_str;
                            newRow["skup_str_t"] = Ciselniky.CisSkupStred.CelyNazev(skup_str.Value);
                        }
                        string druh_pom_j = workfl_hodnoty.GetString(id, "druh_pom_j");
                        if (!string.IsNullOrEmpty(druh_pom_j))
                        {
                            newRow["druh_pom_j"] = druh_pom_j;
                            newRow["druh_pom_j_t"] = new Ciselniky.CisDruhPom().CelyNazev(druh_pom_j);
                        }
                        string misto_vykonu = workfl_hodnoty.GetString(id, "misto_vykonu", ref DtmBezCasu);
                        if (!string.IsNullOrEmpty(misto_vykonu))
                        {
                            newRow["misto_vykonu"] = misto_vykonu;
                            // The place of work has no code-list lookup; its text column simply
                            // repeats the stored value.
                            newRow["misto_vykonu_t"] = misto_vykonu;
                        }
                        // The unconditional GetDb* assignments always overwrite their column,
                        // whatever the type branch set earlier.
                        newRow["typ_tt"] = workfl_hodnoty.GetDbInt16(id, "typ_tt", ref DtmBezCasu);
                        var typ_mzdy = workfl_hodnoty.GetInt16N(id, "typ_mzdy", ref DtmBezCasu);
                        if (typ_mzdy.HasValue){
                            newRow["typ_mzdy"] = typ_mzdy;
                            // The code-list name is wrapped in [% %] markers and passed through
                            // ReadGlobalResource.ZmenaTextu, unlike the plain lookups used for the
                            // centres.
                            newRow["typ_mzdy_t"] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisTypMzdy.Nazev(typ_mzdy.Value) + "%]");
                        }
                        newRow["trida"] = workfl_hodnoty.GetDbInt16(id, "trida", ref DtmBezCasu);
                        newRow["mzd_stup"] = workfl_hodnoty.GetDbInt16(id, "mzd_stup", ref DtmBezCasu);
                        newRow["tarif"] = workfl_hodnoty.GetDbDecimal(id, "tarif", ref DtmBezCasu);
                        newRow["pp_datum_nastupu"] = workfl_hodnoty.GetDbDateTime(id, "pp_datum_nastupu");
                        var prac_kateg = workfl_hodnoty.GetInt16N(id, "prac_kateg", ref DtmBezCasu);
                        if (prac_kateg.HasValue)
                        {
                            newRow["prac_kateg"] = prac_kateg;
                            // The nullable short is turned into its numeric string, since this
                            // code list is searched by string.
                            newRow["prac_kateg_t"] = Ciselniky.CisPracKateg.CelyNazev(prac_kateg.ToString());
                        }
                        var typ_kal = workfl_hodnoty.GetInt16N(id, "typ_kal", ref DtmBezCasu);
                        if (typ_kal.HasValue)
                        {
                            newRow["typ_kal"] = typ_kal;
                            newRow["typ_kal_t"] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%"+Ciselniky.CisPracRozvrh.NazevKalendare(typ_kal.Value) + "%]");
                        }
                        var smena = workfl_hodnoty.GetInt16N(id, "smena", ref DtmBezCasu);
                        if (smena.HasValue) {
                            newRow["smena"] = smena;
                            // A shift name depends on the calendar type. When the request does not
                            // propose a new calendar, the previous one from k_typ_kal_old is used;
                            // with neither present, the shift text stays empty.
                            var typ_kal_sm = typ_kal ?? GetNullOrData.GetInt16(newRow["k_typ_kal_old"]);
                            if (typ_kal_sm.HasValue)
                                newRow["smena_t"] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%"+Ciselniky.CisPracRozvrh.NazevRozvrhu(typ_kal_sm.Value, smena.Value)+"%]");
                        }
                        var skup_prac = workfl_hodnoty.GetString(id, "skup_prac", ref DtmBezCasu);
                        // Only null is skipped here, so an empty string is still stored and looked
                        // up, unlike the string values checked with IsNullOrEmpty.
                        if (skup_prac != null)
                        {
                            newRow["skup_prac"] = skup_prac;
                            // Worker-group names come from universal code list 21; the duration
                            // text below uses list 22 through Nazev.
                            newRow["skup_prac_t"] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisUniv.CelyNazev(21, skup_prac)+"%]");
                        }
                        newRow["hod_uvazek"] = workfl_hodnoty.GetDbDecimal(id, "hod_uvazek", ref DtmBezCasu);
                        newRow["zak_uvazek"] = workfl_hodnoty.GetDbDecimal(id, "zak_uvazek", ref DtmBezCasu);
                        newRow["smluv_pom_uv"] = workfl_hodnoty.GetDbDecimal(id, "smluv_pom_uv", ref DtmBezCasu);
                        string doba_uvazku = workfl_hodnoty.GetString(id, "doba_uvazku");
                        if (!string.IsNullOrEmpty(doba_uvazku))
                        {
                            newRow["doba_uvazku"] = doba_uvazku;
                            newRow["doba_uvazku_t"] = Ciselniky.CisUniv.Nazev(22, doba_uvazku);
                        }
                        newRow["zk_doba"] = workfl_hodnoty.GetDbDateTime(id, "zk_doba");
                        var jkz = workfl_hodnoty.GetInt32N(id, "jkz", ref DtmBezCasu);
                        if (jkz.HasValue)
                        {
                            newRow["jkz"] = jkz;
                            newRow["jkz_t"] = new Ciselniky.CisKzam().CelyNazev(jkz.ToString());
                        }
                        string duvod_nastupu = workfl_hodnoty.GetString(id, "duvod_nastupu");
                        if (!string.IsNullOrEmpty(duvod_nastupu))
                        {
                            newRow["duvod_nastupu"] = duvod_nastupu;
                            newRow["duvod_nastupu_t"] = Ciselniky.CisDuvodNastVyst.Nazev(duvod_nastupu);
                        }
                        newRow["os_hodn"] = workfl_hodnoty.GetDbDecimal(id, "os_hodn", ref DtmBezCasu);
                        newRow["prem_cast"] = workfl_hodnoty.GetDbDecimal(id, "prem_cast", ref DtmBezCasu);
                        {
                            var typ_premii = workfl_hodnoty.GetInt16N(id, "typ_premii");
                            if (typ_premii.HasValue)
                            {
                                newRow["typ_premii"] = typ_premii.Value;
                                // The bonus type is shown as the number and name of the
                                // corresponding wage item.
                                newRow["typ_premii_t"] = Ciselniky.CisMzdPol.CisloNazev(Convert.ToInt16(typ_premii.Value));
                            }
                            newRow["pripl_vedeni"] = workfl_hodnoty.GetDbDecimal(id, "pripl_vedeni", ref DtmBezCasu);
                            newRow["pripl_zvlastni"] = workfl_hodnoty.GetDbDecimal(id, "pripl_zvlastni", ref DtmBezCasu);
                        }
                    }
                }
                finally
                {
                    // Runs whether or not reading failed; the reader is closed only if still open,
                    // then disposed.
                    if (rd != null) { if (!rd.IsClosed) rd.Close(); rd.Dispose(); }
                }     
            }
            // The table holds either one filled row or, for id 0 or a missing request, no rows.
            return dt;
        }


        /// <summary>
        /// список "старых" данных (извлеченных из SQL) заносится в кэш для последующего использования при сохранении
        /// </summary>
        /// <param name="poz_id">id pozadavku</param>
        /// <param name="list">список "старых" данных</param>
        public static void savePriplToCache(int poz_id, List<priplatek> list)
        {
            // The key combines the current user's personal number and the request id, so user 1234
            // and request 56 give "NZdataPripl_1234_56". NotRemovable keeps the list from being
            // evicted under memory pressure.
            CacheInfo.AddItemToCache("NZdataPripl_" + Globals.OsCisloAktUser.ToString() + "_" + poz_id.ToString(), list, CacheItemPriority.NotRemovable);
        }

        /// <summary>
        /// Replaces the stored allowance list of a request in two steps. It first deletes every
        /// saved key that starts with the prefix, then saves each item as JSON under prefix + kod,
        /// so items left out of the list do not survive. With old set, the prefix is
        /// "old_priplatek_", which does not start with "priplatek_", so the two sets never delete
        /// each other. Kod 7 is saved as "priplatek_7" or "old_priplatek_7", and two items with the
        /// same kod map to the same key. Finally the user's cached lists are cleared.
        /// </summary>
        public static void savePriplatkyToWorkflow(List<priplatek> list, int id_poz, bool old = false)
        {
            string keyPrefix = old ? "old_priplatek_" : "priplatek_";
            workfl_hodnoty.GetSavedKeys(id_poz).FindAll(x => x.StartsWith(keyPrefix)).ForEach(klic => workfl_hodnoty.Delete(id_poz, klic, true));
            list.ForEach(x => workfl_hodnoty.Save(id_poz, keyPrefix + x.kod.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(x), true));
            clearPriplatkyCache();
        }

        /// <summary>
        /// Removes every cache entry whose key starts with "NZdataPripl_" plus the current user's
        /// number and an underscore, which covers that user's cached lists for all requests, not
        /// just one.
        /// </summary>
        public static void clearPriplatkyCache()
        {
            CacheInfo.RemoveItemStartWithFromCache("NZdataPripl_" + Globals.OsCisloAktUser.ToString() + "_");
        }
    }
}
