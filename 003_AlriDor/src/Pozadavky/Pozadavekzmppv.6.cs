/*
 * Loads the current data of one employment relationship, keeps it as the "old" values of a
 * request, and reads those values back later. getPomCurrentValues reads a prac_pom row, with
 * joined cost-centre and employee data, into a Hashtable. In that table, keys starting with "k_"
 * mostly hold the raw codes, and the same key without the prefix holds display text from code
 * lists. getPrimyNadrizeny resolves the direct superior from the systemization tree of the current
 * period. savePomOldValues and saveZamOldValues write each entry through workfl_hodnoty.Save under
 * "old_" + key. getPomOldValues reloads a fixed set of those keys, or returns null when nothing
 * was stored.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using Newtonsoft.Json;
using static AlriDor.Obecne.ReadGlobalResource;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Builds the value table for one relationship, identified by personal number and
        /// relationship number. plati_od is used only for the surcharge lookup at the end. If the
        /// query returns no row, the table holds only the "priplatek_" entries.
        /// </summary>
        public static Hashtable getPomCurrentValues(decimal os_cislo, short cislo_pom, DateTime? plati_od)
        {
            var data = new Hashtable();

            // Both joins are LEFT OUTER, so the relationship row is still returned when there is
            // no matching stred or pracovnici row. In that case cis_divize, skup_str and kmen_str
            // come back null, and their name lookups below are skipped.
            string strSQL = "SELECT p.id_pracmist, p.prac_str, z.kmen_str, s.cis_divize, s.skup_str, p.druh_pom_j, p.skup_prac, p.typ_tt, p.typ_mzdy, p.trida, p.mzd_stup, p.tarif" +
                ", p.datum_nastupu, p.prac_kateg, p.typ_kal, p.smena, p.zak_uvazek, p.hod_uvazek, p.smluv_pom_uv, p.doba_uvazku, p.zk_doba, p.jkz, p.duvod_nast" +
                ", p.datum_skut_nast, p.datum_ukonc, p.os_hodn, p.prem_cast, p.typ_premii, p.pripl_vedeni, p.pripl_zvlastni, p.misto_vykonu" +
                " FROM prac_pom p LEFT OUTER JOIN stred s ON s.str = p.prac_str" +
                " LEFT OUTER JOIN pracovnici z ON z.os_cislo = p.os_cislo" +
                " WHERE p.os_cislo = @os_cislo AND p.cislo_pom = @cislo_pom";

            // The parameter names match the @os_cislo and @cislo_pom placeholders in strSQL;
            // renaming one side without the other breaks the query.
            ParametryPrikazu listParametry = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
            };

            // Declared outside the try so that the finally block can close the reader even if
            // ExecuteReader or a lookup throws.
            IDataReader dcReader = null;

            try
            {
                // listParametry is passed by ref to ExecuteReader.
                dcReader = SqlPrikaz.ExecuteReader(strSQL, ref listParametry);

                // Only the first returned row is used. When there is no row, none of the
                // relationship keys are set, and callers see them as missing.
                if (dcReader.Read())
                {
                    //Pracoviště - místo výkonu
                    int? id_pracmist = GetNullOrData.GetInt32(dcReader, "id_pracmist");
                    // The workplace name and the superior lookup both need the workplace id, so
                    // without it neither the id_pracmist keys nor the primy_nadrizeny keys are
                    // written.
                    if (id_pracmist.HasValue)
                    {
                        data["k_id_pracmist"] = id_pracmist;
                        // The raw id is stored under the "k_" key and the full name under the
                        // plain key; the other code-list fields below follow the same pairing.
                        data["id_pracmist"] = PracovniMista.PracMisto.CelyNazev(id_pracmist.Value);

                        //přímý nadřízený
                        decimal? prim_nad = getPrimyNadrizeny(id_pracmist);
                        if (prim_nad.HasValue)
                        {
                            data["k_primy_nadrizeny"] = prim_nad;
                            // Only a found superior adds these two keys; otherwise they stay
                            // absent from the table.
                            data["primy_nadrizeny"] = Pracovnik.CeleJmeno(prim_nad.Value);
                        }
                    }

                    // The full cost-centre name is looked up only when the code read from the row
                    // is not null.
                    data["k_prac_str"] = GetNullOrData.GetString(dcReader, "prac_str", "", true);
                    if (data["k_prac_str"] != null)
                    {
                        data["prac_str"] = CisStredisko.CelyNazev((string)data["k_prac_str"]);
                    }

                    data["k_kmen_str_p"] = GetNullOrData.GetString(dcReader, "kmen_str", "", true);
                    if (data["k_kmen_str_p"] != null)
                    {
                        data["kmen_str_p"] = CisStredisko.CelyNazev((string)data["k_kmen_str_p"]);
                    }

                    // Division and centre group come from the stred join as Int32, so they are
                    // unboxed as int for their name lookups.
                    data["k_divize"] = GetNullOrData.GetInt32(dcReader, "cis_divize");
                    if (data["k_divize"] != null)
                    {
                        data["divize"] = CisDivize.CelyNazev((int)data["k_divize"]);
                    }

                    data["k_skup_str"] = GetNullOrData.GetInt32(dcReader, "skup_str");
                    if (data["k_skup_str"] != null)
                    {
                        data["skup_str"] = CisSkupStred.CelyNazev((int)data["k_skup_str"]);
                    }

                    data["k_druh_pom_j"] = GetNullOrData.GetString(dcReader, "druh_pom_j", "", true);
                    if (data["k_druh_pom_j"] != null)
                    {
                        // CisDruhPom is used through a new instance, unlike the static lookups
                        // around it.
                        data["druh_pom_j"] = new CisDruhPom().CelyNazev((string)data["k_druh_pom_j"]);
                    }

                    // Místo výkonu
                    string nmistovykonu = GetNullOrData.GetString(dcReader, "misto_vykonu", null, true);
                    // The row's own misto_vykonu wins when it is non-empty. Otherwise the place is
                    // derived from the workplace id through getMistoVykonu, and it is null when
                    // there is no workplace either.
                    string mistovykonu = string.IsNullOrEmpty(nmistovykonu) ? (id_pracmist.HasValue ? Pozadavekzmppv.getMistoVykonu(id_pracmist.Value) : null) : nmistovykonu;

                    // A null place is stored as a single space under both keys, so once a row has
                    // been read both keys always exist.
                    data["k_misto_vykonu"] = mistovykonu ?? " ";
                    data["misto_vykonu"] = mistovykonu ?? " ";

                    //Typ TT
                    data["k_typ_tt"] = GetNullOrData.GetInt16(dcReader, "typ_tt");
                    data["typ_tt"] = GetNullOrData.GetInt16(dcReader, "typ_tt");

                    //Typ mzdy
                    data["k_typ_mzdy"] = GetNullOrData.GetInt16(dcReader, "typ_mzdy");
                    // The type name is wrapped in "[%" and "%]" and passed to ZmenaTextu, imported
                    // from ReadGlobalResource; the type of calendar, worker group and shift texts
                    // below are built the same way.
                    data["typ_mzdy"] = ZmenaTextu("[%" + CisTypMzdy.Nazev((short)data["k_typ_mzdy"]) + "%]");

                    //Třída
                    data["k_trida"] = GetNullOrData.GetInt16(dcReader, "trida");
                    data["trida"] = GetNullOrData.GetInt16(dcReader, "trida");

                    //Mzdový stupeň
                    data["k_mzd_stup"] = GetNullOrData.GetInt16(dcReader, "mzd_stup");
                    data["mzd_stup"] = GetNullOrData.GetInt16(dcReader, "mzd_stup");

                    //Tarif
                    data["k_tarif"] = GetNullOrData.GetDecimal(dcReader, "tarif");
                    data["tarif"] = GetNullOrData.GetDecimal(dcReader, "tarif");

                    //Osobní hodnocení
                    data["k_os_hodn"] = GetNullOrData.GetDecimal(dcReader, "os_hodn");
                    data["os_hodn"] = GetNullOrData.GetDecimal(dcReader, "os_hodn");

                    // Prémie - částka
                    data["k_prem_cast"] = GetNullOrData.GetDecimal(dcReader, "prem_cast");
                    data["prem_cast"] = GetNullOrData.GetDecimal(dcReader, "prem_cast");

                    // Typ prémií
                    data["k_typ_premii"] = GetNullOrData.GetInt32(dcReader, "typ_premii");
                    if (data["k_typ_premii"] != null)
                    {
                        // The code is read as Int32 but converted to Int16 for
                        // CisMzdPol.CisloNazev; Convert.ToInt16 throws OverflowException for
                        // values above 32767 or below -32768.
                        data["typ_premii"] = CisMzdPol.CisloNazev(Convert.ToInt16(data["k_typ_premii"]));
                    }

                    // Příplatky
                    //Příplatek za vedení
                    data["k_pripl_vedeni"] = GetNullOrData.GetDecimal(dcReader, "pripl_vedeni");
                    data["pripl_vedeni"] = GetNullOrData.GetDecimal(dcReader, "pripl_vedeni");

                    //Zvláštní příplatek
                    data["k_pripl_zvlastni"] = GetNullOrData.GetDecimal(dcReader, "pripl_zvlastni");
                    data["pripl_zvlastni"] = GetNullOrData.GetDecimal(dcReader, "pripl_zvlastni");

                    //Datum nástupu do práce u PP
                    data["k_pp_datum_nastupu"] = GetNullOrData.GetDateTime(dcReader, "datum_nastupu");
                    data["pp_datum_nastupu"] = GetNullOrData.GetDateTime(dcReader, "datum_nastupu");

                    //Datum skutečného nástupu
                    data["k_datum_skut_nast"] = GetNullOrData.GetDateTime(dcReader, "datum_skut_nast");
                    data["datum_skut_nast"] = GetNullOrData.GetDateTime(dcReader, "datum_skut_nast");

                    //Datum ukončení vztahu k podniku
                    data["k_datum_ukonc"] = GetNullOrData.GetDateTime(dcReader, "datum_ukonc");
                    data["datum_ukonc"] = GetNullOrData.GetDateTime(dcReader, "datum_ukonc");

                    //Kategorie
                    data["k_prac_kateg"] = GetNullOrData.GetInt16(dcReader, "prac_kateg");
                    if (data["k_prac_kateg"] != null)
                    {
                        // CisPracKateg.CelyNazev takes the category as a string, so the short code
                        // is converted with ToString.
                        data["prac_kateg"] = CisPracKateg.CelyNazev(data["k_prac_kateg"].ToString());
                    }

                    //typ kalendáře
                    data["k_typ_kal"] = GetNullOrData.GetInt16(dcReader, "typ_kal");
                    if (data["k_typ_kal"] != null)
                    {
                        data["typ_kal"] = ZmenaTextu("[%" + CisPracRozvrh.NazevKalendare((short)data["k_typ_kal"]) + "%]");
                    }

                    //skupina pracovníků
                    data["k_skup_prac"] = GetNullOrData.GetString(dcReader, "skup_prac", true);
                    if (data["k_skup_prac"] != null)
                    {
                        data["skup_prac"] = ZmenaTextu("[%" + CisUniv.CelyNazev(21, (string)data["k_skup_prac"]) + "%]");
                    }

                    //směna
                    data["k_smena"] = GetNullOrData.GetInt16(dcReader, "smena");
                    // The shift name is looked up per calendar type, so it is resolved only when
                    // both the shift and the calendar type are present.
                    if (data["k_smena"] != null && data["k_typ_kal"] != null)
                    {
                        data["smena"] = ZmenaTextu("[%" + CisPracRozvrh.NazevRozvrhu((short)data["k_typ_kal"], (short)data["k_smena"]) + "%]");
                    }

                    //hodinový úvazek
                    data["k_hod_uvazek"] = GetNullOrData.GetDecimal(dcReader, "hod_uvazek");
                    data["hod_uvazek"] = GetNullOrData.GetDecimal(dcReader, "hod_uvazek");

                    //normalizovaný úvazek
                    data["k_zak_uvazek"] = GetNullOrData.GetDecimal(dcReader, "zak_uvazek");
                    data["zak_uvazek"] = GetNullOrData.GetDecimal(dcReader, "zak_uvazek");

                    //smluvní úvazek
                    data["k_smluv_pom_uv"] = GetNullOrData.GetDecimal(dcReader, "smluv_pom_uv");
                    data["smluv_pom_uv"] = GetNullOrData.GetDecimal(dcReader, "smluv_pom_uv");

                    //doba úvazku
                    data["k_doba_uvazku"] = GetNullOrData.GetString(dcReader, "doba_uvazku", "", true);
                    if (data["k_doba_uvazku"] != null)
                    {
                        data["doba_uvazku"] = CisUniv.Nazev(22, data["k_doba_uvazku"].ToString());
                    }

                    //doba pro kterou byla smlouva sjednána
                    data["k_zk_doba"] = GetNullOrData.GetDateTime(dcReader, "zk_doba");
                    data["zk_doba"] = GetNullOrData.GetDateTime(dcReader, "zk_doba");

                    //Jednotné klasifikační zatřídění
                    data["k_jkz"] = GetNullOrData.GetInt32(dcReader, "jkz");

                    if (data["k_jkz"] != null)
                    {
                        // CisKzam takes the classification code as a string, so the Int32 read
                        // from the row is converted with ToString.
                        data["jkz"] = new CisKzam().CelyNazev(data["k_jkz"].ToString());
                    }

                    //důvod nástupu/vystupu
                    data["k_duvod_nastupu"] = GetNullOrData.GetString(dcReader, "duvod_nast", "", true);
                    if (data["k_duvod_nastupu"] != null)
                    {
                        data["duvod_nastupu"] = CisDuvodNastVyst.Nazev(data["k_duvod_nastupu"].ToString());

                    }
                }
            }
            finally
            {
                // The reader is closed if still open and then disposed, on both normal exit and
                // exceptions, before the surcharges are loaded.
                if (dcReader != null)
                {
                    if (!dcReader.IsClosed)
                    {
                        dcReader.Close();
                    }
                    dcReader.Dispose();
                }
            }

            // Each surcharge is stored as JSON under "priplatek_" plus its code. Two items with
            // the same code write the same key, so the later one overwrites the earlier. For
            // example, an item with code 5 becomes the key "priplatek_5".
            getPriplatkyOld(os_cislo, cislo_pom, null, plati_od).ForEach(x =>
            {
                data["priplatek_" + x.kod.ToString()] = JsonConvert.SerializeObject(x);
            });

            return data;
        }

        /// <summary>
        /// Najde v platne systemizaci primeho nadrizeneho pracoviste predaneho v parametru id_pracmist.
        /// Pokud je primych nadrizenych vic, vraci se ten s nejnizsim osobnim cislem.
        /// </summary>
        /// <param name="id_pracmist">Id systemizovaneho mista ve strome</param>
        /// <returns>Osobni cislo primeho nadrizeneho, nebo null</returns>
        public static Decimal? getPrimyNadrizeny(int? id_pracmist)
        {
            // A null workplace id returns null at once, without building the systemization tree.
            if (id_pracmist.HasValue)
            {
                var spod = new AlriDor.Systemizace.SystemizacePodniku();

                // The tree is built for the systemization valid in Globals.AktObdobi, with
                // employees included, so that people can be read from its nodes.
                var strom = spod.SystemizaceStrom(
                    AlriDor.Systemizace.SystemizacePodniku.IdPlatneSystemizace(Globals.AktObdobi),
                    Globals.AktObdobi, new AlriDor.Systemizace.StavStromu { Zamestnanci = true }
                );

                // Without a tree, or without a superior list, there is no superior, and null is
                // returned.
                if (strom == null)
                {
                    return null;
                }
                var prim_nad = strom.PrimoNadrizeniLide(id_pracmist.Value);

                if (prim_nad == null)
                {
                    return null;
                }
                
                // Sorting ascending picks the lowest personal number; for example, superiors 1052
                // and 877 give 877.
                return prim_nad.OrderBy(x => x).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Stores the employee values as "old_" entries of the request, passing true to Save.
        /// DataTable entries are skipped. Any value whose string form is empty is stored as null,
        /// so "" becomes null while 0 stays 0.
        /// </summary>
        public static void saveZamOldValues(Hashtable zam, int id_poz)
        {
            foreach (var key in zam.Keys)
            {
                if (!(zam[key] is DataTable))
                {
                    object val = string.IsNullOrEmpty(zam[key]?.ToString()) ? null : zam[key];
                    workfl_hodnoty.Save(id_poz, "old_" + key, val, true);
                }
            }
        }

        /// <summary>
        /// Stores every relationship entry unchanged under "old_" + key, passing false to Save.
        /// This includes nulls and the "priplatek_" JSON entries from getPomCurrentValues.
        /// </summary>
        public static void savePomOldValues(Hashtable pomer, int id_poz)
        {
            foreach (var key in pomer.Keys)
            {
                workfl_hodnoty.Save(id_poz, "old_" + key, pomer[key], false);
            }
        }

        /// <summary>
        /// Reloads the old relationship values of request poz_id under their original keys. Only
        /// the keys listed here are read; "priplatek_" entries are not reloaded by this method.
        /// </summary>
        public static Hashtable getPomOldValues(int poz_id)
        {
            Hashtable pomer = new Hashtable();
            // Display texts are read back as strings, while numeric and date fields are read with
            // their own typed getters.
            pomer["id_pracmist"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_id_pracmist"));
            pomer["primy_nadrizeny"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_primy_nadrizeny"));
            pomer["prac_str"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_prac_str"));
            pomer["kmen_str_p"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_kmen_str_p"));
            pomer["divize"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_divize"));
            pomer["skup_str"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_skup_str"));
            pomer["druh_pom_j"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_druh_pom_j"));
            pomer["misto_vykonu"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_misto_vykonu"));
            // typ_tt is stored as a number under both keys, so its display key is read as Int16,
            // not as text.
            pomer["typ_tt"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_typ_tt"));

            //Typ mzdy
            pomer["typ_mzdy"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_typ_mzdy"));

            //Třída
            pomer["trida"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_trida"));

            //Mzdový stupeň
            pomer["mzd_stup"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_mzd_stup"));

            //Tarif
            pomer["tarif"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_tarif"));

            //Osobní hodnocení
            pomer["os_hodn"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_os_hodn"));

            // Prémie - částka
            pomer["prem_cast"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_prem_cast"));

            // Typ prémií
            pomer["typ_premii"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_typ_premii"));

            // Příplatky
            //Příplatek za vedení
            pomer["pripl_vedeni"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_pripl_vedeni"));

            //Zvláštní příplatek
            pomer["pripl_zvlastni"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_pripl_zvlastni"));

            //Datum nástupu do práce u PP
            pomer["pp_datum_nastupu"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_pp_datum_nastupu"));

            //Datum skutečného nástupu
            pomer["datum_skut_nast"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_datum_skut_nast"));

            //Datum ukončení vztahu k podniku
            pomer["datum_ukonc"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_datum_ukonc"));

            //Kategorie
            pomer["prac_kateg"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_prac_kateg"));

            //typ kalendáře

            pomer["typ_kal"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_typ_kal"));

            //skupina pracovníků

            pomer["skup_prac"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_skup_prac"));

            //směna
            pomer["smena"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_smena"));

            //hodinový úvazek
            pomer["hod_uvazek"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_hod_uvazek"));

            //normalizovaný úvazek
            pomer["zak_uvazek"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_zak_uvazek"));

            //smluvní úvazek
            pomer["smluv_pom_uv"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_smluv_pom_uv"));

            //doba úvazku
            pomer["doba_uvazku"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_doba_uvazku"));

            //doba pro kterou byla smlouva sjednána
            pomer["zk_doba"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_zk_doba"));

            //Jednotné klasifikační zatřídění

            pomer["jkz"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_jkz"));

            //důvod nástupu/vystupu

            pomer["duvod_nastupu"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_duvod_nastupu"));


            // The raw "k_" codes are read back with the types getPomCurrentValues stored them
            // with, for example Int32 for k_divize and Decimal for k_primy_nadrizeny.
            pomer["k_id_pracmist"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_k_id_pracmist"));
            pomer["k_primy_nadrizeny"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_primy_nadrizeny"));
            pomer["k_prac_str"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_k_prac_str"));
            pomer["k_kmen_str_p"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_k_kmen_str_p"));
            pomer["k_divize"] = GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "old_k_divize"));
            pomer["k_skup_str"] = GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "old_k_skup_str"));
            pomer["k_druh_pom_j"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_druh_pom_j"));
            // k_misto_vykonu is filled from "old_misto_vykonu", which getPomCurrentValues saved
            // with the same value as the "k_" key.
            pomer["k_misto_vykonu"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_misto_vykonu"));

            //Typ TT
            pomer["k_typ_tt"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_typ_tt"));

            //Typ mzdy
            pomer["k_typ_mzdy"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_typ_mzdy"));

            //Třída
            pomer["k_trida"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_trida"));

            //Mzdový stupeň
            pomer["k_mzd_stup"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_mzd_stup"));

            //Tarif
            pomer["k_tarif"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_tarif"));

            //Osobní hodnocení
            pomer["k_os_hodn"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_os_hodn"));

            // Prémie - částka
            pomer["k_prem_cast"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_prem_cast"));

            // Typ prémií
            pomer["k_typ_premii"] = GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "old_k_typ_premii"));

            // Příplatky
            //Příplatek za vedení
            pomer["k_pripl_vedeni"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_pripl_vedeni"));

            //Zvláštní příplatek
            pomer["k_pripl_zvlastni"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_pripl_zvlastni"));

            //Datum nástupu do práce u PP
            pomer["k_pp_datum_nastupu"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_k_pp_datum_nastupu"));

            //Datum skutečného nástupu
            pomer["k_datum_skut_nast"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_k_datum_skut_nast"));

            //Datum ukončení vztahu k podniku
            pomer["k_datum_ukonc"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_k_datum_ukonc"));

            //Kategorie
            pomer["k_prac_kateg"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_prac_kateg"));

            //typ kalendáře
            pomer["k_typ_kal"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_typ_kal"));

            //skupina pracovníků
            pomer["k_skup_prac"] = GetNullOrData.GetString(workfl_hodnoty.GetString(poz_id, "old_k_skup_prac"));

            //směna
            pomer["k_smena"] = GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "old_k_smena"));

            //hodinový úvazek
            pomer["k_hod_uvazek"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_hod_uvazek"));

            //normalizovaný úvazek
            pomer["k_zak_uvazek"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_zak_uvazek"));

            //smluvní úvazek
            pomer["k_smluv_pom_uv"] = GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "old_k_smluv_pom_uv"));

            //doba úvazku
            pomer["k_doba_uvazku"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_k_doba_uvazku"));

            //doba pro kterou byla smlouva sjednána
            pomer["k_zk_doba"] = GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "old_k_zk_doba"));

            //Jednotné klasifikační zatřídění
            pomer["k_jkz"] = GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "old_k_jkz"));

            //důvod nástupu/vystupu
            pomer["k_duvod_nastupu"] = GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "old_k_duvod_nastupu"));


            // The record counts as empty until some value is found. A value counts when it is a
            // non-empty string or a non-null value of another type.
            bool prazdneRecord = true;

            foreach (var key in pomer.Keys)
            {
                // The string check comes first, so "" does not count as stored data but 0 does.
                // Because getPomCurrentValues stores a single space for a missing place of work, a
                // saved record always has at least one non-empty string.
                if (pomer[key] is string ? !string.IsNullOrEmpty((string)pomer[key]) : pomer[key] != null)
                {
                    prazdneRecord = false;
                    break;
                }
            }

            // Null tells the caller that no old values were saved for this request, as opposed to
            // a table filled only with nulls.
            return prazdneRecord ? null : pomer;
        }
    }
}
