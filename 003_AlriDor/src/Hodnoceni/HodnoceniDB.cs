/*
 * Evaluation logic for the Hodnoceni class, working against the hz_hod_hla, hz_akce_plan,
 * hz_hod_cil and hz_hod_pol tables. GetTermin and NactiParametryZalozek read settings of the
 * evaluation action that an evaluation belongs to. KontrolaUplnostiHodnoceni first narrows the tab
 * flags in a ParamsH through NactiParametryZalozek. It then uses cti_par_pri_zamknuti to decide
 * which agendas must be complete before locking. CopyCile and CopyCileToNaslCile rebuild goal rows
 * by deleting the target set and reinserting through Insert_cile. CopyFromHodnocení and
 * Typy_kompetenci build DataTables for data-bound select sources.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Prava;
using Telerik.Windows.Zip;
using AlriDor.Obecne;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO.Compression;
using ExpressionEvaluator;
using System.Windows.Forms;


namespace AlriDor.Hodnoceni
{
    /// <summary>
    /// Hodnocení
    /// </summary>
    public partial class Hodnoceni
    {
        /// <summary>
        /// Vraci termin pro zadanou akci hodnoceni.
        /// </summary>
        public static void GetTermin(int Id, out DateTime? termin_od, out DateTime? termin_do)
        {
            // Both out values stay null when the evaluation id matches no row, so callers must
            // handle missing dates.
            termin_od = null;
            termin_do = null;
            DataTable dt = SqlPrikaz.ExecuteCommand("SELECT p.termin_od, p.termin_do FROM hz_hod_hla h INNER JOIN hz_akce_plan p ON p.id = h.id_ha WHERE h.id = " + SqlPrikaz.ValueToString(Id), false) as DataTable;
            // The join returns at most the plan of this one evaluation, so only the first row is
            // read.
            if (dt.Rows.Count > 0)
            {
                termin_od = GetNullOrData.GetDateTime(dt.Rows[0]["termin_od"]);
                termin_do = GetNullOrData.GetDateTime(dt.Rows[0]["termin_do"]);
            }
        }

        /// <summary>
        /// Vraci true pokud je hodnoceni uplne, jinak vraci v error popis chyby.
        /// </summary>
        public static bool KontrolaUplnostiHodnoceni(int id, out string error)
        {
            error = string.Empty;
            ParamsH parsH = new ParamsH();
            // The parameter is looked up per evaluation action, resolved from the evaluation id
            // through GetIdHa. Each character of the returned string controls one agenda, as read
            // by cti_par_pri_zamknuti.
            string par = parsH["kontrola_pri_zamknuti", GetIdHa(id)];
            // For the current customer named here, an empty parameter falls back to "0200". By
            // cti_par_pri_zamknuti that checks only goals (position 2 is '2'), and only in state
            // 2; positions 1 and 4 are '0' and disable the other checks.
            if (Zakaznik.IsCurrent("ALRARIX BYTY") && string.IsNullOrEmpty(par))
                par = "0200";
            char ch;
            DataTable dt = null;
            // Passing only the evaluation id makes the tab flags in parsH drop to "0" wherever the
            // action plan switches a tab off. The boolean result is not used, so a missing row
            // leaves the flags as configured.
            NactiParametryZalozek(null, id, ref parsH);

            //kompetence - sebehodnoceni
            if (parsH["syst_zal_seb_kom_v", null] == "1" && cti_par_pri_zamknuti(par, 1, (short)clsHod.edtSeb, out ch))
            {
                // The competence table is loaded at most once and shared by the self-evaluation
                // and evaluation checks below.
                dt = dt ?? Kompetence(id, null, 2);
                // Incomplete means some competence row has a null hodn_join. For example, 5 rows
                // with 4 non-null values gives 5 > 4 and fails.
                if (dt.Rows.Count > (int)dt.Compute("Count(hodn_join)", "hodn_join is not null"))
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Hodnocení kompetencí není provedeno sebehodnocení%]");
                    return false;
                }
            }
            if (parsH["syst_zal_kom_v", null] == "1" && cti_par_pri_zamknuti(par, 1, (short)clsHod.edtHod, out ch))
            {
                // Reuses the table loaded for the self-evaluation check if that branch already
                // ran.
                dt = dt ?? Kompetence(id, null, 2);
                // Same comparison as above, but on hodn_obd, the value counted for the evaluation
                // stage.
                if (dt.Rows.Count > (int)dt.Compute("Count(hodn_obd)", "hodn_obd is not null"))
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Hodnocení kompetencí není provedeno hodnocení%]");
                    return false;
                }
            }
            // cíle - sebehodnoceni
            DataTable dtCil = null;
            if (parsH["syst_zal_seb_cil_v", null] == "1" && cti_par_pri_zamknuti(par, 2, (short)clsHod.edtSeb, out ch))
            {
                // Goals are loaded once and shared by all goal checks. Only rows with empty =
                // false count as real goals.
                dtCil = dtCil ?? Cile(id, 1, 2);
                if (dtCil.Select("empty = false").Count() > (int)dtCil.Compute("Count(hodnoceni_join)", "hodnoceni_join is not null"))
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Hodnocení cílů není provedeno sebehodnocení%]");

                    return false;
                }
            }
            // The min/max count checks depend only on the tab flag, not on the
            // kontrola_pri_zamknuti character. The completeness check at the end of this block
            // does use that character.
            if (parsH["syst_zal_cil_v", null] == "1")
            {
                dtCil = dtCil ?? Cile(id, 1, 2);
                int min;
                // A missing, non-numeric or zero minimum disables this check. The message is
                // inflected by count, e.g. 1 goal filled with min 3 yields the singular form and
                // "3" with the plural form.
                if (int.TryParse(parsH["cile_cil_pocet_min", null], out min) && min > 0 && dtCil.Select("empty = false").Count() < min)
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Cíle {0}. Je nutné vyplnit alespoň {1}%]", F_String.SkloneniPodleCisla(dtCil.Select("empty = false").Count(), ReadGlobalResource.ZmenaTextu("[%je {0} cíl%]", dtCil.Select("empty = false").Count()), ReadGlobalResource.ZmenaTextu("[%jsou {0} cíle%]", dtCil.Select("empty = false").Count()), ReadGlobalResource.ZmenaTextu("[%je {0} cílů%]", dtCil.Select("empty = false").Count())), min.ToString() + " " + F_String.SkloneniPodleCisla(min, ReadGlobalResource.ZmenaTextu("[%cíl%]"), ReadGlobalResource.ZmenaTextu("[%cíle%]"), ReadGlobalResource.ZmenaTextu("[%cílů%]")));
                    return false;
                }
                int max;
                // As for the minimum, a maximum of zero or one that does not parse means no upper
                // limit.
                if (int.TryParse(parsH["cile_cil_pocet_max", null], out max) && max > 0 && dtCil.Select("empty = false").Count() > max)
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Cíle {0}. Může být vloženo nejvýše {1}%]", dtCil.Select("empty = false").Count().ToString() + " " + F_String.SkloneniPodleCisla(dtCil.Select("empty = false").Count(), ReadGlobalResource.ZmenaTextu("[%je {0} cíl%]"), ReadGlobalResource.ZmenaTextu("[%jsou {0} cíle%]"), ReadGlobalResource.ZmenaTextu("[%je {0} cílů%]")), max.ToString() + " " + F_String.SkloneniPodleCisla(max, ReadGlobalResource.ZmenaTextu("[%cíl%]"), ReadGlobalResource.ZmenaTextu("[%cíle%]"), ReadGlobalResource.ZmenaTextu("[%cílů%]")));

                    return false;
                }
                // Every real goal must carry a non-null hodnoceni. For example, 3 goals with 2
                // rated fails.
                if (cti_par_pri_zamknuti(par, 2, (short)clsHod.edtHod, out ch) && (dtCil.Select("empty = false").Count() > (int)dtCil.Compute("Count(hodnoceni)", "hodnoceni IS NOT NULL")))
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Hodnocení cílů není provedeno hodnocení%]");
                    return false;
                }
            }

            // Slovní hodnocení - sebehodnoceni
            if (parsH["syst_zal_seb_slo_v", null] == "1" && cti_par_pri_zamknuti(par, 4, (short)clsHod.edtSeb, out ch))
            {
                // Verbal evaluation is loaded separately for kind 1 (self-evaluation) and kind 2
                // (evaluation). A row with a null poznamka counts as missing.
                DataTable dtSlo = Slovni(id, 1);
                if (dtSlo.Rows.Count > (int)dtSlo.Compute("Count(poznamka)", "poznamka is not null"))
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Hodnocení slovní není provedeno sebehodnocení%]");
                    return false;
                }
            }
            if (parsH["syst_zal_slo_v", null] == "1" && cti_par_pri_zamknuti(par, 4, (short)clsHod.edtHod, out ch))
            {
                DataTable dtSlo = Slovni(id, 2);
                if (dtSlo.Rows.Count > (int)dtSlo.Compute("Count(poznamka)", "poznamka is not null"))
                {
                    error = ReadGlobalResource.ZmenaTextu("[%V agendě Hodnocení slovní není provedeno hodnocení%]");
                    return false;
                }
            }
            // Reached only when every enabled check passed; error stays empty.
            return true;
        }

        /// <summary>
        /// Vrací true pokud parametr kontrola_pri_zamknuti na dané pozici vyžaduje kontrolu pro daný stav editace.
        /// </summary>
        private static bool cti_par_pri_zamknuti(string par, int agenda, short? sta_edt, out char ch)
        {
            // Positions are 1-based. A string shorter than the agenda number is treated as '0', so
            // e.g. "02" disables agenda 4.
            if (par.Length < agenda)
                ch = '0';
            else
                ch = par[agenda - 1];

            // '0' always disables the check, for any edit state.
            if (ch == '0')
                return false;


            // For agendas 1, 2 and 4, 'v' or '3' requires the check in every edit state. '1'
            // requires it only when sta_edt is 1 and '2' only when sta_edt is 2. Agenda 3 and any
            // other number never require it.
            switch (agenda)
            {
                case 1: //hz_hod_pol
                    return ((ch == 'v' || ch == '3') || (sta_edt == 1 && ch == '1') || sta_edt == 2 && ch == '2');

                case 2: //hz_hod_cil
                    return (ch == 'v' || ch == '3') || (sta_edt == 1 && ch == '1') || (sta_edt == 2 && ch == '2');
                case 3:
                    return false;
                case 4: //hz_hod_slo
                    return (ch == 'v' || ch == '3') || (sta_edt == 1 && ch == '1') || (sta_edt == 2 && ch == '2');

                default: return false;
            }
        }

        /// <summary>
        /// Načte parametry záložek zadaného hodnocení do dané třídy ParamsH
        /// </summary>
        public static bool NactiParametryZalozek(int? id_ha, int? id_hla, ref ParamsH _params)
        {
            // With neither id given, nothing is read and the flags are left untouched.
            if (id_ha.HasValue || id_hla.HasValue)
            {
                // The evaluation id takes precedence. It is resolved to its action through a join,
                // while an action id filters hz_akce_plan directly.
                string cmd = "SELECT a.id, a.cislo, a.nazev, a.obdobi_od, a.obdobi_do, a.zv_kom, a.zv_cil, a.zv_ncil, a.zv_slo, a.zv_mot, a.zv_sko, a.zv_roz, a.termin_do, a.zamknuto FROM hz_akce_plan a";
                if (id_hla.HasValue)
                    cmd += " INNER JOIN hz_hod_hla h ON h.id_ha = a.id AND h.id = @id";
                else
                    cmd += " WHERE a.id = @id";

                // The same @id parameter carries whichever id was chosen above.
                ParametryPrikazu parP = new ParametryPrikazu() { new VelmeZo("id", id_hla ?? id_ha) };
                System.Data.DataTable dtT = SqlPrikaz.ExecuteCommand(cmd, true, ref parP);
                if (dtT.Rows.Count > 0)
                {
                    // záložky
                    _params["syst_zal_kom_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_kom"], 0) == 1 && _params["syst_zal_kom_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_cil_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_cil"], 0) == 1 && _params["syst_zal_cil_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_ncil_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_ncil"], 0) == 1 && _params["syst_zal_ncil_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_slo_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_slo"], 0) == 1 && _params["syst_zal_slo_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_mot_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_mot"], 0) == 1 && _params["syst_zal_mot_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_sko_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_sko"], 0) == 1 && _params["syst_zal_sko_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_roz_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_roz"], 0) == 1 && _params["syst_zal_roz_v", null] == "1" ? "1" : "0";

                    // Self-evaluation flags are narrowed by the same zv_* columns as the
                    // evaluation flags, so one plan column controls both variants of a tab.
                    _params["syst_zal_seb_kom_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_kom"], 0) == 1 && _params["syst_zal_seb_kom_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_seb_cil_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_cil"], 0) == 1 && _params["syst_zal_seb_cil_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_seb_ncil_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_ncil"], 0) == 1 && _params["syst_zal_seb_ncil_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_seb_slo_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_slo"], 0) == 1 && _params["syst_zal_seb_slo_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_seb_mot_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_mot"], 0) == 1 && _params["syst_zal_seb_mot_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_seb_sko_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_sko"], 0) == 1 && _params["syst_zal_seb_sko_v", null] == "1" ? "1" : "0";
                    _params["syst_zal_seb_roz_v", null] = GetNullOrData.GetInt16(dtT.Rows[0]["zv_roz"], 0) == 1 && _params["syst_zal_seb_roz_v", null] == "1" ? "1" : "0";

                    // true only when the plan row was found and the flags were updated.
                    return true;
                }
            }
            // false means _params was left as the caller passed it.
            return false;
        }

        /// <summary>
        /// Bere data pro datový zdroj kopie do Nového položení z hodnocení
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable CopyFromHodnocení(int id_ha)
        {
            string cmd = "SELECT h.id, h.os_cislo, h.prac_str, h.cislo_pom, h.id_pracmista, h.zamknuto, h.datum_hodnoceni, h.hodnotil FROM hz_hod_hla h " +
                "WHERE h.id_ha = " + id_ha + "  ORDER BY h.os_cislo, h.cislo_pom";
            // The schema is built up front so that an empty result still has every column the data
            // source binds to.
            DataTable dt = new DataTable("hz_hod_hla");
            dt.Columns.Add("id", System.Type.GetType("System.Int32"));
            dt.Columns.Add("os_cislo", System.Type.GetType("System.Decimal"));
            dt.Columns.Add("jmeno", System.Type.GetType("System.String"));
            dt.Columns.Add("prac_str", System.Type.GetType("System.String"));
            dt.Columns.Add("cislo_pom", System.Type.GetType("System.Int32"));
            dt.Columns.Add("id_pracmista", System.Type.GetType("System.String"));

            // An id of zero returns the empty schema without querying.
            if (id_ha == 0)
                return dt;

            RadkovePrava r = Globals.RadkovePrava;
            IDataReader dpReader = null;
            try
            {
                dpReader = SqlPrikaz.ExecuteReader(cmd, null);
                while (dpReader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dpReader, "os_cislo", Decimal.Zero);
                    short? cislo_pom = GetNullOrData.GetInt16(dpReader, "cislo_pom");
                    // A row is kept only if row-level rights allow access to this personal number
                    // and employment, and the personal number is not the logged-in user's.
                    if (r.OsCislo(os_cislo, cislo_pom, false) && Globals.OsCisloAktUser != os_cislo)
                    {
                        DataRow row = dt.NewRow();
                        row["id"] = GetNullOrData.GetDbInt32(dpReader, "id");
                        row["os_cislo"] = os_cislo;
                        // The name is not part of the query; it is looked up per row by personal
                        // number.
                        row["jmeno"] = Pracovnik.CeleJmeno(os_cislo);
                        row["prac_str"] = GetNullOrData.GetString(dpReader, dpReader.GetOrdinal("prac_str"), string.Empty);
                        // A null cislo_pom leaves the column as DBNull instead of writing a value.
                        if (cislo_pom != null)
                            row["cislo_pom"] = cislo_pom;
                        // The workplace id is converted to its number; a null id is passed on as
                        // 0.
                        row["id_pracmista"] = PracovniMista.PracMisto.CisloPM(GetNullOrData.GetInt32(dpReader, "id_pracmista", 0));
                        dt.Rows.Add(row);
                    }
                }
            }
            finally
            {
                // The reader is closed and disposed even when reading or a lookup throws.
                if (dpReader != null)
                {
                    if (!dpReader.IsClosed)
                        dpReader.Close();
                    dpReader.Dispose();
                }
            }
            return dt;
        }

        /// <summary>
        /// Kopírování cílů do daného položení
        /// </summary>
        public static void CopyCile(int id_from, int id_to, short druh)
        {
            // Source goals of the given kind are read before the target's goals of that kind are
            // deleted. Rows of other kinds in the target are kept.
            DataTable dt = Cile(id_from, druh, (short)clsHod.edtHod);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM hz_hod_cil WHERE idp = " + id_to + " AND druh = " + druh);
            foreach (DataRow row in dt.Rows)
            {
                int cil = GetNullOrData.GetInt32(row["cil"], 0);
                string text = GetNullOrData.GetString(row["text"]);
                // A missing weight defaults to 1 and a missing value to zero; the other nullable
                // fields are copied as they are.
                short vaha = GetNullOrData.GetInt16(row["vaha"], 1);
                int? hodnoceni = GetNullOrData.GetInt32(row["hodnoceni"]);
                DateTime? termin = GetNullOrData.GetDateTime(row["termin"]);
                decimal hodnota = GetNullOrData.GetDecimal(GetNullOrData.GetDecimal(row["hodnota"]), Decimal.Zero);
                string poznamka = GetNullOrData.GetString(row["poznamka"]);
                string kroky = GetNullOrData.GetString(row["kroky"]);
                string ocek_vystup = GetNullOrData.GetString(row["ocek_vystup"]);
                // Each goal is reinserted under id_to with the same kind. The edit state argument
                // is 2 and the constant 3 is passed in the position after poznamka.
                Insert_cile(id_to, druh, 2, cil, text, vaha, hodnota, hodnoceni, termin, poznamka, 3, kroky, ocek_vystup);

            }
        }

        /// <summary>
        /// Kopirovani sebehodnocenych cilu do hodnocenych cilu a schvalenych pro daneho zamestnance.
        /// </summary>
        /// <param name="id">Id hodnoceni akce</param>
        /// <returns>vraci po kopirovani sebehodnocenych cilu do hodnocenych cilu a schvalenych pocet vlozenych radku.</returns>
        public static int CopyCileToNaslCile(int id)
        {
            // Kind 2 goals of this evaluation are replaced as a whole, so repeated calls do not
            // accumulate rows.
            ParametryPrikazu parP = new ParametryPrikazu() { new VelmeZo("id", DbType.Int32, id), new VelmeZo("druh", DbType.Int16, (short)2) };
            SqlPrikaz.ExecuteNonQuery("DELETE FROM hz_hod_cil WHERE idp = @id AND druh = @druh", ref parP);

            // Counts the inserted rows and is returned to the caller.
            int ret = 0;

            // kopirovani sebehodnocenych cilu do hodnocenych cilu a schvalenych pro daneho zamestnance
            Cile(id, 1, (short)clsHod.edtHod).ToList(new { cil = 0, text = "", vaha = (int?)0, hodnota = (decimal?)0, kroky = "", ocek_vystup = "" }).ForEach(x => { Insert_cile(id, 2, (short)clsHod.edtHod, x.cil, x.text, (short)(x.vaha ?? 1), x.hodnota ?? 0, (int?)null, (DateTime?)null, null, 3, x.kroky, x.ocek_vystup); ret++; });

            // Each kind 1 goal becomes one kind 2 goal that keeps text, weight (default 1), value
            // (default 0), steps and expected output. Rating, deadline and note start empty.
            return ret;
        }

        /// <summary>
        /// Vraci typy pro dane hodnoceni a stav editace.
        /// </summary>
        /// <param name="Id">id hodnoceni</param>
        /// <param name="sta_edt">stav editace, 1 sebehodnoceni, 2 hodnoceni a schvalene</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Typy_kompetenci(int Id, short sta_edt)
        {
            // Passing null as Typ returns all competence types.
            return Typy_kompetenci(Id, sta_edt, null);
        }

        /// <summary>
        /// Vraci typy pro dane hodnoceni a stav editace.
        /// </summary>
        /// <param name="Id">id hodnoceni</param>
        /// <param name="sta_edt">stav editace, 1 sebehodnoceni, 2 hodnoceni a schvalene</param>
        /// <param name="Typ">Typ kompetence, pokud není vyplněn, vrací všechny typy.</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Typy_kompetenci(int Id, short sta_edt, int? Typ)
        {
            // One row per competence type that has items on this evaluation, sorted by type name.
            // The filter uses stored edit state 2, and Typ narrows the result to a single type
            // when given.
            string cmd = "SELECT k.typ_kompetenci, t.nazev_typu FROM hz_hod_pol h, kompetence k, kompetence_typy t " +
                            "WHERE h.pozadavek = k.cislo AND k.typ_kompetenci = t.typ_kompetenci AND h.idp = " + Id.ToString() +
                            (Typ != null ? " AND t.typ_kompetenci = " + Typ.ToString() : "") +
                            " AND h.sta_edt = 2 " +
                           " GROUP BY k.typ_kompetenci, t.nazev_typu ORDER BY t.nazev_typu";

            DataTable dt = new DataTable();
            dt.Columns.Add("typ_kompetenci", typeof(int));
            dt.Columns.Add("nazev_typu", typeof(string));
            dt.Columns.Add("parent", typeof(int));
            dt.Columns.Add("expanded", typeof(bool));

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd, null);
                // Only the first row gets expanded = true, so after the sort by name the first
                // type appears expanded and the rest collapsed.
                bool expanded = true;
                while (dr.Read())
                {
                    DataRow row = dt.NewRow();
                    row["typ_kompetenci"] = GetNullOrData.GetDbInt32(dr, "typ_kompetenci");
                    row["nazev_typu"] = GetNullOrData.GetString(dr, "nazev_typu", string.Empty);
                    row["expanded"] = expanded;
                    dt.Rows.Add(row);
                    expanded = false;
                }
            }
            finally
            {
                // The reader is released in finally, so an exception while reading does not leave
                // it open.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }
            return dt;
        }
    }
}
