/*
 * Reads, compares and saves the employment data of a workflow request that records a new hire or a
 * change of employment relation. getPomNewValues loads the proposed values into a Hashtable with
 * "k_" keys, and addTextToValues then adds a display text for each one under the key without the
 * prefix. GetOldOsCisloCompare looks up an existing personal number from the birth number and
 * builds a table of old and new values, using format to turn them into text. Insert opens a
 * transaction, creates the workflow head and body, saves the snapshot of old values for a change
 * request, saves the new data and advances the workflow, then commits. The other methods are
 * lookups that these steps or callers use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using AlriDor.Extensions;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Načtení hodnot během workflow
        /// </summary>
        public static Hashtable getPomNewValues(int poz_id, Hashtable old)
        {
            // Each value is read from workfl_hodnoty for this request and stored under the column
            // name with a "k_" prefix. The prefixed keys are the ones that addTextToValues later
            // turns into display texts.
            Hashtable h = new Hashtable();

            h["k_id_pracmist"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "id_pracmist"));
            h["k_primy_nadrizeny"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "primy_nadrizeny"));
            h["k_prac_str"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "prac_str"));
            h["k_kmen_str_p"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "kmen_str_p"));
            h["k_divize"] = Data.GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "divize"));
            h["k_skup_str"] = Data.GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "skup_str"));
            h["k_druh_pom_j"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "druh_pom_j"));
            h["k_misto_vykonu"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetString(poz_id, "misto_vykonu"));

            h["k_typ_tt"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "typ_tt"));
            h["k_typ_mzdy"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "typ_mzdy"));
            h["k_trida"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "trida"));
            h["k_mzd_stup"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "mzd_stup"));
            h["k_tarif"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "tarif"));
            h["k_os_hodn"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "os_hodn"));
            h["k_prem_cast"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "prem_cast"));
            h["k_typ_premii"] = Data.GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "typ_premii"));
            h["k_pripl_vedeni"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "pripl_vedeni"));
            h["k_pripl_zvlastni"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "pripl_zvlastni"));

            h["k_pp_datum_nastupu"] = Data.GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "pp_datum_nastupu"));
            h["k_datum_skut_nast"] = Data.GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "datum_skut_nast"));
            h["k_datum_ukonc"] = Data.GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "datum_ukonc"));
            h["k_prac_kateg"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "prac_kateg"));
            h["k_typ_kal"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "typ_kal"));
            h["k_smena"] = Data.GetNullOrData.GetInt16(workfl_hodnoty.GetDbInt16(poz_id, "smena"));
            h["k_skup_prac"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "skup_prac"));
            h["k_hod_uvazek"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "hod_uvazek"));
            h["k_zak_uvazek"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "zak_uvazek"));
            h["k_smluv_pom_uv"] = Data.GetNullOrData.GetDecimal(workfl_hodnoty.GetDbDecimal(poz_id, "smluv_pom_uv"));
            h["k_doba_uvazku"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "doba_uvazku"));
            h["k_zk_doba"] = Data.GetNullOrData.GetDateTime(workfl_hodnoty.GetDbDateTime(poz_id, "zk_doba"));
            h["k_jkz"] = Data.GetNullOrData.GetInt32(workfl_hodnoty.GetDbInt32(poz_id, "jkz"));
            h["k_duvod_nastupu"] = Data.GetNullOrData.GetString(workfl_hodnoty.GetDbString(poz_id, "duvod_nastupu"));

            // When earlier values are supplied, they act as defaults. Any new value that is null
            // or an empty string is replaced by the value stored under the same key in old.
            if (old != null)
            {
                // The keys are copied to an array first because the loop writes to h. Assigning
                // through the Hashtable indexer while enumerating h.Keys would make the enumerator
                // throw an InvalidOperationException.
                string[] keys = new string[h.Keys.Count];
                h.Keys.CopyTo(keys, 0);
                foreach (string key in keys)
                {
                    // Strings count as missing when they are empty as well as when they are null.
                    // Every other type counts as missing only when it is null.
                    if ((h[key] is string) ? String.IsNullOrEmpty((string)h[key]) : h[key] == null)
                        h[key] = old[key];
                    else
                        if (h[key] is DateTime || h[key] is DateTime?)
                        {
                            // A boxed DateTime? holds a plain DateTime, so this cast handles both
                            // checks above. A date equal to DateTime.MaxValue.Date becomes null,
                            // but this happens only inside the branch where old was given.
                            DateTime? value = (DateTime?)h[key];
                            if (value == DateTime.MaxValue.Date)
                                h[key] = null;
                        }
                }
            }

            // If every value is null or an empty string, the method returns null instead of an
            // empty table. Callers can therefore tell that nothing was entered without checking
            // each key.
            bool empty = true;
            foreach (object o in h.Keys)
            {
                if ((h[o] is string) ? !String.IsNullOrEmpty((string)h[o]) : h[o] != null)
                {
                    empty = false;
                    break;
                }
            }
            return empty ? null : h;
        }


        /// <summary>
        /// Returns null and sets os_cislo to null when no earlier record is found for the birth
        /// number. Otherwise it returns one row per field of the listed groups, holding the group
        /// order, group name, field heading, field name, old text and new text.
        /// </summary>
        public static DataTable GetOldOsCisloCompare(int id_poz, out decimal? os_cislo, string rc = null)
        {
            DataTable ret = null;
            os_cislo = GetOldOsCislo(id_poz, rc);
            if (os_cislo != null)
            {
                // Groups are keyed by the skupina text that getPole reports for each field. The
                // number sets the group order, and the bracketed text is passed to ZmenaTextu to
                // get the displayed group name.
                Dictionary<string, iz<string, int, string>> grupy = new[] {
                    new iz<string, int, string>("Zaměstnanec", 1, "[%Zaměstnanec%]"),
                    new iz<string, int, string>("Kontakt", 2, "[%Kontaktní údaje%]"),
                    new iz<string, int, string>("Vzdělání", 3, "[%Vzdělání%]"),
                    new iz<string, int, string>("Bydliště", 4, "[%Bydliště%]"),
                    new iz<string, int, string>("Doručovací", 5, "[%Doručovací adresa%]"),
                    new iz<string, int, string>("Evidenční", 6, "[%Evidenční údaje%]")
            }.ToList().ToDictionary(x => x.grupa);

                // The two dictionaries come from the same request: the true flag gives the old
                // values and the false flag gives the new ones.
                Dictionary<string, object> old = getZamValues(id_poz, true);
                Dictionary<string, object> nove = getZamValues(id_poz, false);

                // Fields whose group is not in grupy are dropped. For each remaining field, a "_t"
                // text variant is preferred over the raw value, so a key such as "st_prisl_t" wins
                // over "st_prisl". A field found in neither form shows as an empty string.
                ret = getPole().
                    FindAll(x => grupy.ContainsKey(x.skupina)).
                    Select(x => new
                    jb<int, string, string, string, string, string>
                    (grupy[x.skupina].g,
                    Obecne.ReadGlobalResource.ZmenaTextu(grupy[x.skupina].nazev),
                    Obecne.ReadGlobalResource.ZmenaTextu(x.nadpis), x.data_field,
                    format(old.ContainsKey(x.data_field + "_t") ? old[x.data_field + "_t"] : (old.ContainsKey(x.data_field) ? old[x.data_field] : "")),
                    format(nove.ContainsKey(x.data_field + "_t") ? nove[x.data_field + "_t"] : (nove.ContainsKey(x.data_field) ? nove[x.data_field] : ""))))
                    .ToDataTable();
            }
            return ret;
        }

        public static decimal? GetOldOsCislo(int id_poz, string rc = null)
        {
            decimal? ret = null;
            // An explicit rc takes priority. The rodne_cislo stored in the workflow values is used
            // only when rc is null or empty.
            rc = string.IsNullOrEmpty(rc) ? workfl_hodnoty.GetString(id_poz, "rodne_cislo") : rc;
            // The lookup runs only for a positive request id and a birth number exactly 10
            // characters long. Otherwise the method returns null without querying.
            if (!String.IsNullOrEmpty(rc) && id_poz > 0 && rc.Length == 10)
            {
                // The search is limited to the company of the personal number stored on the
                // workflow head. The same birth number in another company is therefore not
                // matched.
                int idPodniku = Funkce.Pracovnik.IdPodniku(new workfl_hl(id_poz).GetOsCislo());
                // With several matching employees, the newest datum_nastupu is taken first, and
                // ExecuteScalar returns that os_cislo.
                string sql = "SELECT os_cislo FROM pracovnici z WHERE z.rodne_cislo = @rodne_cislo AND z.id_podniku = @id_podniku ORDER BY z.datum_nastupu DESC";
                Data.ParametryPrikazu pp = new Data.ParametryPrikazu
                {
                    new Data.VelmeZo("rodne_cislo", DbType.String, rc),
                    new Data.VelmeZo("id_podniku", DbType.Decimal, idPodniku),
                };
                decimal? val = Data.SqlPrikaz.ExecuteScalar<decimal?>(sql, null, ref pp);
                if (val != null)
                    return val;
            }
            return ret;
        }
        /// <summary>
        /// Je hlavniho planym pomeru do data 
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="platnost_od"></param>
        /// <returns></returns>
        public static bool getHlavniPlatnyPomer(decimal os_cislo, DateTime platnost_od, out DateTime? plati_do)
        {
            // Selects the end dates of relations with druh_pom '1' that are open-ended
            // (datum_ukonc NULL) or still valid on platnost_od.
            String s = "SELECT p.datum_ukonc FROM prac_pom p WHERE p.os_cislo = @os_cislo AND p.druh_pom = '1' AND (p.datum_ukonc IS NULL OR p.datum_ukonc >= @platnost_od)";
            Data.ParametryPrikazu pp = new Data.ParametryPrikazu
            {
                new Data.VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new Data.VelmeZo("platnost_od", DbType.Date, platnost_od)
            };
            List<DateTime?> l = Data.SqlPrikaz.ExecuteScalarList<DateTime?>(s, null, ref pp, true);
            // plati_do is the first returned date. A null plati_do together with a true result
            // means an open-ended relation, and a null with a false result means no row was found.
            plati_do = l.FirstOrDefault();
            return l.Count > 0;
        }

        /// <summary>
        /// Builds the text shown in the comparison table. DateTime.MinValue counts as empty and
        /// gives null. Other dates use the short date pattern of the current culture. Decimals use
        /// the "N" format of the current culture, so in en-US 1234.5 becomes "1,234.50". Anything
        /// else uses ToString.
        /// </summary>
        private static string format(object value)
        {
            if (value is DateTime || value is DateTime?)
            {
                value = (DateTime?)value == DateTime.MinValue ? null : value;
                return (value as DateTime?)?.ToShortDateString();
            }
            if (value is decimal || value is decimal?)
            {
                return (value as decimal?)?.ToString("N");
            }
            return value?.ToString();
        }

        public static string getMistoVykonu(int id_pracmist, AlriDor.PracovniMista.PracMistAtrib atr = null)
        {
            // When no attribute set is passed, one is loaded for this position only, with
            // attributes 53 and 81 valid on today's date. Callers handling many positions can pass
            // a shared instance.
            atr = atr ?? new PracovniMista.PracMistAtrib(new List<int> { id_pracmist }, new List<short> { 53, 81 }, null, DateTime.Now.Date, null, false);

            short soucast;
            string misto_vykonu = atr.HodnotaAtributu(id_pracmist, 53, out soucast);
            // An attribute value counts only when the soucast reported with it is positive.
            // Otherwise the value is discarded.
            misto_vykonu = soucast > 0 ? misto_vykonu : null;

            // Fallback path: attribute 81 is used as a building key, and the building's
            // misto_vykonu is returned. When that lookup gives nothing, the result stays null or
            // empty.
            if (String.IsNullOrEmpty(misto_vykonu))
            {
                soucast = 0;
                string misto = atr.HodnotaAtributu(id_pracmist, 81, out soucast);
                misto = soucast > 0 ? misto : null;

                if (!String.IsNullOrEmpty(misto))
                {
                    string val = Ciselniky.CisBudovy.GetBudova(misto)?.misto_vykonu;
                    if (!string.IsNullOrEmpty(val))
                        misto_vykonu = val;
                }
            }
            return misto_vykonu;
        }


        public static string getTypPozadavku(int id_poz)
        {
            // Returns the request's typ with surrounding spaces removed. The ?. keeps a null typ
            // as null.
            Data.ParametryPrikazu pp = new Data.ParametryPrikazu { new Data.VelmeZo("id_poz", DbType.Int32, id_poz) };
            string typ = Data.SqlPrikaz.ExecuteScalar<string>("SELECT typ FROM workfl_hl WHERE id_poz = @id_poz", ref pp);
            return typ?.Trim();
        }

        /// <summary>
        /// Adds a display text for every "k_" key, stored under the same name without the prefix.
        /// For example, "k_prac_str" gives "prac_str" holding the full centre name. The table is
        /// changed in place and also returned. A null table is returned as null.
        /// </summary>
        public static Hashtable addTextToValues(Hashtable values)
        {
            if (values != null)
            {
                // The key list is copied first because the loop adds new keys to the Hashtable.
                // Adding while enumerating its Keys would throw.
                string[] keys = new string[values.Keys.Count];
                values.Keys.CopyTo(keys, 0);

                foreach (string ks in keys.ToList().FindAll(x => x.StartsWith("k_")))
                {
                    if (values[ks] != null)
                    {
                        int num;
                        // The numeric branches match only when their value parses. For example, a
                        // k_divize of "abc" fails int.TryParse, skips all later branches because
                        // the key differs, and reaches the final else. There the raw value is
                        // copied unchanged.
                        if (ks == "k_id_pracmist" && int.TryParse(values["k_id_pracmist"].ToString(), out num))
                        {
                            values["id_pracmist"] = PracovniMista.PracMisto.CelyNazev(num);
                        }
                        else if (ks == "k_primy_nadrizeny" && decimal.TryParse(values["k_primy_nadrizeny"]?.ToString(), out decimal dnum))
                        {
                            values["primy_nadrizeny"] = Funkce.Pracovnik.CeleJmeno(dnum, "{prijmeni} {jmeno}");
                        }
                        else if (ks == "k_prac_str")
                        {
                            values["prac_str"] = Ciselniky.CisStredisko.CelyNazev(values["k_prac_str"].ToString());
                        }
                        else if (ks == "k_kmen_str_p")
                        {
                            values["kmen_str_p"] = Ciselniky.CisStredisko.CelyNazev(values["k_kmen_str_p"].ToString());
                        }
                        else if (ks == "k_divize" && int.TryParse(values["k_divize"]?.ToString(), out num))
                        {
                            values["divize"] = Ciselniky.CisDivize.CelyNazev(num);
                        }
                        else if (ks == "k_skup_str" && int.TryParse(values["k_skup_str"]?.ToString(), out num))
                        {
                            values["skup_str"] = Ciselniky.CisSkupStred.CelyNazev(num);
                        }
                        else if (ks == "k_druh_pom_j")
                        {
                            values["druh_pom_j"] = new Ciselniky.CisDruhPom().CelyNazev(values["k_druh_pom_j"].ToString());
                        }
                        else if (ks == "k_misto_vykonu")
                        {
                            values["misto_vykonu"] = values["k_misto_vykonu"];
                        }
                        else if (ks == "k_typ_mzdy" && short.TryParse(values["k_typ_mzdy"]?.ToString(), out short tmnum))
                        {
                            values["typ_mzdy"] = Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisTypMzdy.Nazev(tmnum) + "%]");
                        }
                        else if (ks == "k_prac_kateg")
                        {
                            values["prac_kateg"] = Ciselniky.CisPracKateg.CelyNazev(values["k_prac_kateg"].ToString());
                        }
                        else if (ks == "k_typ_kal" && short.TryParse(values["k_typ_kal"]?.ToString(), out short tknum))
                        {
                            values["typ_kal"] = Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisPracRozvrh.NazevKalendare(tknum) + "%]");
                        }
                        else if (ks == "k_skup_prac")
                        {
                            values["skup_prac"] = Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisUniv.CelyNazev(21, values["k_skup_prac"].ToString()) + "%]");
                        }
                        else if (ks == "k_smena" && short.TryParse(values["k_typ_kal"]?.ToString(), out short sknum) && short.TryParse(values["k_smena"]?.ToString(), out short smnum))
                        {
                            values["smena"] = Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisPracRozvrh.NazevRozvrhu(sknum, smnum) + "%]");
                        }
                        else if (ks == "k_jkz")
                        {
                            values["jkz"] = new Ciselniky.CisKzam().CelyNazev(values["k_jkz"].ToString());
                        }
                        else if (ks == "k_duvod_nastupu")
                        {
                            values["duvod_nastupu"] = Ciselniky.CisDuvodNastVyst.Nazev(values["k_duvod_nastupu"].ToString());
                        }
                        else if (ks == "k_doba_uvazku")
                        {
                            values["doba_uvazku"] = Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisUniv.CelyNazev(22, values["k_doba_uvazku"].ToString()) + "%]");
                        }
                        else if (ks == "k_typ_premii")
                        {
                            // Unlike the parsed branches, Convert.ToInt16 throws when k_typ_premii
                            // cannot be converted to a short.
                            values["typ_premii"] = Obecne.ReadGlobalResource.ZmenaTextu("[%" + Ciselniky.CisMzdPol.CisloNazev(System.Convert.ToInt16(values["k_typ_premii"])) + "%]");
                        }
                        else
                        {
                            // Keys that have no lookup, such as k_tarif or dates, keep their raw
                            // value under the key without the prefix.
                            values[ks.Substring(2)] = values[ks];
                        }
                    }
                    else
                    {
                        // A null source value also clears the display key, so a stale text from an
                        // earlier call does not survive.
                        values[ks.Substring(2)] = null;
                    }
                }

            }
            return values;
        }

        /// <summary>
        /// Seznam státních příslušností pro DataSource
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Seznam()
        {
            // The table has three columns: the code, the Czech name and a combined "code - name"
            // text used as the visible item.
            DataTable ret = new DataTable();
            ret.Columns.Add("kod_ciselny", typeof(string));
            ret.Columns.Add("cesky", typeof(string));
            ret.Columns.Add("cely_nazev", typeof(string));

            IDataReader dr = null;
            try
            {
                // A first row with an empty code is added before the data. Its other columns stay
                // unset, so the list shows an empty choice at the top.
                DataRow dd = ret.Rows.Add();
                dd["kod_ciselny"] = "";
                dr = Data.SqlPrikaz.ExecuteReader("SELECT kod_ciselny, cesky FROM cis_st_prisl ORDER BY cesky");
                while (dr.Read())
                {
                    DataRow r = ret.Rows.Add();
                    // Code and name are trimmed before they are combined. For example, "CZ" and
                    // "Česká republika" give "CZ - Česká republika".
                    string kod = Data.GetNullOrData.GetString(dr, "kod_ciselny").Trim();
                    string nazev = Data.GetNullOrData.GetString(dr, "cesky").Trim();
                    string celyNazev = kod + " - " + nazev;
                    r["kod_ciselny"] = kod;
                    r["cesky"] = nazev;
                    r["cely_nazev"] = celyNazev;
                }
            }
            finally
            {
                // The reader is closed and disposed in finally, so it is released even when a read
                // throws.
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }
            return ret;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, short typ_zadosti,
            decimal adresat, decimal? os_cislo, short? cislo_pom, DateTime? vyridit_do, string duvod,
            string titul, string jmeno, string prijmeni, string rodne_jmeno, string titul_za, string rodne_cislo, string misto_narozeni,
            string rodin_stav, short deti_pro_duch, string st_prisl, string tr_ulice, string tr_cislo, string misto_trv,
            string psc_trv, string kmen_str, DateTime? datum_nastupu, DateTime? plati_od, int? id_pracmist,
            decimal? primy_nadrizeny, string prac_str, string kmen_str_p, int? divize, int? skup_str, string druh_pom_j,
            string misto_vykonu, string skup_prac, short? typ_mzdy, short? trida, short? mzd_stup, decimal? tarif,
            DateTime? pp_datum_nastupu, short? prac_kateg, short? typ_kal, short? smena, decimal? hod_uvazek, decimal? zak_uvazek,
            decimal? smluv_pom_uv, string doba_uvazku, DateTime? zk_doba, int? jkz, string duvod_nastupu,
            string stat_nar, string stat_adr, string trv_postcode, string pr_ulice, string pr_cislo,
            string misto_prech, string prech_stat_adr, string psc_prech, string prech_postcode, string vsechna_prij,
            string cislo_op, string cislo_pasu, string c_pov_pobytu, string vydal_povol_pobyt, string telefon, string email,
            string cislo_uctu, string kod_banky, string vzd_stupen, string vzd_obor, string rp, int exekuce, short? zdrav_poj,
            string inv_stupen, DateTime? inv_od, DateTime? datum_skut_nast, DateTime? datum_ukonc, decimal? os_hodn, decimal? prem_cast,
            int? typ_premii, decimal? pripl_vedeni, decimal? pripl_zvlastni, int postizeni, string iban, string swift)
        {
            // All inserts below share one connection and transaction. Any exception rolls back the
            // whole request, so no workflow head is left without its body or values.
            using (Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // wfname and procid are filled by Workfl_hl_insert and reused when the
                    // workflow is advanced.
                    string wfname = "";
                    int? procid = null;
                    // typ_zadosti 0 starts a "nastupzam" workflow. Every other value starts a
                    // "zmppv" workflow. Both store their values in workfl_hodnoty.
                    if (typ_zadosti == 0)
                        id_poz = Workfl_hl_insert("nastupzam", "workfl_hodnoty", ref wfname, ref procid);
                    else
                        id_poz = Workfl_hl_insert("zmppv", "workfl_hodnoty", ref wfname, ref procid);

                    // vlozeni body
                    DateTime pl_od = plati_od.HasValue ? plati_od.Value.PrvniDen() : Globals.AktObdobi;
                    // The {0} placeholder receives the new serial id. The obdobi column comes from
                    // PrvniDen of plati_od, or Globals.AktObdobi when plati_od is missing.
                    Data.SqlPrikaz.InsertWithSerial(
                        "insert into workfl_body (id, id_poz, verze, vyridit_do, obdobi, datum, zapsal) values({0},"
                        + id_poz + ", 1, " + Data.SqlPrikaz.ValueToString(vyridit_do)
                        + ", " + Data.SqlPrikaz.ValueToString(pl_od)
                        + ", " + Data.SqlPrikaz.ValueToString(DateTime.Now)
                        + ", " + Data.SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")", "workfl_body", "id", true);

                    // Only a change request with both a personal number and a relation number
                    // saves a snapshot of the current relation. That snapshot becomes the old side
                    // for later comparisons.
                    if (typ_zadosti == 1 && os_cislo != null && cislo_pom != null)
                    {
                        savePomOldValues(getPomCurrentValues(os_cislo.Value, cislo_pom.Value, plati_od), id_poz);
                    }

                    // _save runs after the snapshot, so the stored old values reflect the state
                    // before this request's data is written.
                    _save(id_poz, true, typ_zadosti, os_cislo, cislo_pom,
                        titul, jmeno, prijmeni, rodne_jmeno, titul_za, rodne_cislo, misto_narozeni, rodin_stav, deti_pro_duch, st_prisl,
                        tr_ulice, tr_cislo, misto_trv, psc_trv, kmen_str, datum_nastupu, plati_od, id_pracmist, primy_nadrizeny, prac_str,
                        kmen_str_p, divize, skup_str, druh_pom_j, misto_vykonu, skup_prac, typ_mzdy, trida, mzd_stup, tarif,
                        pp_datum_nastupu, prac_kateg, typ_kal, smena, hod_uvazek, zak_uvazek, smluv_pom_uv, doba_uvazku, zk_doba,
                        jkz, duvod_nastupu, stat_nar, stat_adr, trv_postcode, pr_ulice, pr_cislo,
                        misto_prech, prech_stat_adr, psc_prech, prech_postcode, vsechna_prij, cislo_op, cislo_pasu, c_pov_pobytu, vydal_povol_pobyt, telefon, email,
                        cislo_uctu, kod_banky, vzd_stupen, vzd_obor, rp, exekuce, zdrav_poj, inv_stupen, inv_od, datum_skut_nast, datum_ukonc,
                        os_hodn, prem_cast, typ_premii, pripl_vedeni, pripl_zvlastni, postizeni, iban, swift);

                    // odeslani zpravy o zmene
                    if (!Zakaznik.IsCurrent("RALVAREX"))
                    {
                        // The workflow is advanced, with a message to adresat, for every customer
                        // except the one matched here.
                        WorkflowProces.KrokProcesu(id_poz, wfname, adresat, duvod);
                    }
                    // Commit is the final step, so a failure in saving or in the workflow step
                    // leaves nothing written.
                    Data.SqlPrikaz.Commit();
                }
                catch 
                {
                    // The rollback happens before the exception is rethrown unchanged to the
                    // caller.
                    Data.SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Provedeni prikazu potvrzujiciho zpracovani workflow 
        /// </summary>
        /// <param name="id_poz"></param>
        public void KrokProcesu(int id_poz, string typ_wf)
        {
            // Confirming the step delegates wholly to AutPosun with the same request id and
            // workflow type.
            AutPosun(id_poz, typ_wf);
        }

    }
}
