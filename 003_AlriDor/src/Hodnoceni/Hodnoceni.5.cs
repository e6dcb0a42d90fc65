/*
 * Reads and edits the education-plan rows of hz_hod_roz. Each row hangs under an evaluation header
 * in hz_hod_hla, and each header points to a planned action in hz_akce_plan. The read methods run
 * one SQL query, copy each reader row into a hand-built DataTable, and pick the note text by the
 * rozv_poznamka_v value of ParamsH. They also turn the stored approval code into a translated
 * resource text. Every write first asks VzdelavaniAkceZamknuto whether the owning action has
 * zamek_roz = 1 and skips the change if so; the main update also keeps the full note in info_blob
 * with usage 50 and mirrors the row into pozadav_funk. Vzdelavani keeps its last result in
 * zalVzdelavani and hands it back while the table name still matches.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.Security;

namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {
        /// <summary>
        /// Vrací souhrnný seznam vzdělávacích aktivit.
        /// </summary>
        public static DataTable SouhrnVzdelavani(int? id_ha)
        {
            // Settings holder whose rozv_poznamka_v value is looked up again for every row inside
            // the loop and decides where the note text comes from.
            ParamsH ps = new ParamsH();

            // Column order matters here: GetBlobString below reads the blob by ordinal 11, which
            // is b.informace in this SELECT, so adding a column before it would read a different
            // field. The info_blob join keeps only blobs with usage 50, the same code the update
            // writes with.
            string sql =
                "SELECT h.idp, h.pc, h.cil, c.text_osve, h.zpusob, h.termin, h.rlz, " +
                    "h.datum, h.ind, h.kompetence, h.poznamka, b.informace, b2.kodovani, " +
                    "b2.komprese, h.id_blobu, h.id, p.os_cislo, hla.cislo_pom, p.prijmeni, p.jmeno, p.kmen_str, s.nazev AS str_nazev, h.schvaleno, h.cena, " +
                    "c.cena AS cena_osve " +
                "FROM hz_hod_hla hla " +
                        "INNER JOIN hz_hod_roz h ON h.idp = hla.id " +
                        "INNER JOIN pracovnici p ON p.os_cislo = hla.os_cislo " +
                        "LEFT OUTER JOIN sko_cisl c ON c.cislo = h.cil " +
                    "LEFT OUTER JOIN info_blob b ON h.id_blobu = b.id AND (b.pouziti = 50) " +
                    "LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id " +
                         "LEFT OUTER JOIN stred s ON s.str = p.kmen_str " +

                 "WHERE hla.id_ha = " + id_ha +
                " ORDER BY p.os_cislo, h.pc";

            DataTable tbl = new DataTable();

            // The schema is built by hand so callers get the same columns even when no data is
            // read; kompetence_nazev is declared but never filled in this method.
            tbl.Columns.Add("id", typeof(int));
            tbl.Columns.Add("idp", typeof(int));
            tbl.Columns.Add("os_cislo", typeof(Decimal));
            tbl.Columns.Add("cislo_pom", typeof(short));
            tbl.Columns.Add("jmeno", typeof(System.String));
            tbl.Columns.Add("prijmeni", typeof(System.String));
            tbl.Columns.Add("pc", typeof(int));
            tbl.Columns.Add("kompetence", typeof(System.String));
            tbl.Columns.Add("kompetence_nazev", typeof(System.String));
            tbl.Columns.Add("cil", typeof(System.String));
            tbl.Columns.Add("nazev", typeof(System.String));
            tbl.Columns.Add("zpusob", typeof(System.String));
            tbl.Columns.Add("termin", typeof(DateTime));
            tbl.Columns.Add("rlz", typeof(System.String));
            tbl.Columns.Add("datum", typeof(DateTime));
            tbl.Columns.Add("ind", typeof(short));
            tbl.Columns.Add("poznamka", typeof(System.String));
            tbl.Columns.Add("empty", typeof(bool));
            tbl.Columns.Add("id_blobu", typeof(int));
            tbl.Columns.Add("schvaleno", typeof(short));
            tbl.Columns.Add("schvaleno_text", typeof(System.String));
            tbl.Columns.Add("cena", typeof(Decimal));
            tbl.Columns.Add("kmen_str", typeof(System.String));
            tbl.Columns.Add("str_nazev", typeof(System.String));

            // Without an action id the query is not run; the caller gets one row of nulls and the
            // table name "empty" as the marker, unlike Vzdelavani, which flags its placeholder row
            // through the empty column.
            if (!id_ha.HasValue)
            {
                DataRow rw = tbl.NewRow();
                tbl.Rows.Add(rw);
                tbl.TableName = "empty";
                return tbl;
            }

            RadkovePrava prava = Globals.RadkovePrava;

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (dr.Read())
                {
                    // A null employee number or employment ordinal is read as 0 before the rights
                    // check.
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);
                    short cislo_pom = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
                    // A row is kept only when RadkovePrava.OsCislo accepts this employee number
                    // and ordinal, so the summary can hold fewer rows than the query returned, and
                    // can end up with no rows and no placeholder.
                    if (prava.OsCislo(os_cislo, cislo_pom))
                    {
                        DataRow rw = tbl.NewRow();
                        rw["id"] = GetNullOrData.GetDbInt32(dr, "id");
                        rw["idp"] = GetNullOrData.GetDbInt32(dr, "idp");
                        rw["pc"] = GetNullOrData.GetDbInt32(dr, "pc");
                        rw["os_cislo"] = os_cislo;
                        rw["cislo_pom"] = cislo_pom;
                        rw["prijmeni"] = GetNullOrData.GetString(dr, "prijmeni", string.Empty, true);
                        rw["jmeno"] = GetNullOrData.GetString(dr, "jmeno", string.Empty, true);
                        rw["kompetence"] = GetNullOrData.GetDbString(dr, "kompetence", true);
                        rw["cil"] = GetNullOrData.GetString(dr, "cil", string.Empty, true);
                        rw["nazev"] = GetNullOrData.GetStringPreklad(dr, "text_osve", string.Empty, true);
                        rw["zpusob"] = GetNullOrData.GetString(dr, "zpusob", string.Empty, true);
                        rw["termin"] = GetNullOrData.GetDbTDate(dr, "termin");
                        rw["rlz"] = GetNullOrData.GetString(dr, "rlz", string.Empty, true);
                        rw["datum"] = GetNullOrData.GetDbTDate(dr, "datum");
                        rw["ind"] = GetNullOrData.GetDbInt16(dr, "ind");
                        short? schvaleno = GetNullOrData.GetInt16(dr, "schvaleno");
                        rw["schvaleno"] = GetNullOrData.GetDbInt16(dr, "schvaleno");
                        // A stored 1 becomes the translated approved text, any other non-null
                        // value the rejected text, and null an empty string.
                        rw["schvaleno_text"] = (schvaleno.HasValue ? (((int?)schvaleno) == 1 ? ReadGlobalResource.ZmenaTextu("[%Schváleno%]") : ReadGlobalResource.ZmenaTextu("[%Zamítnuto%]")) : "");
                        decimal? cena = GetNullOrData.GetDecimal(dr, "cena");
                        decimal? cena_osve = GetNullOrData.GetDecimal(dr, "cena_osve");
                        // Price falls back from the row's own cena to the catalogue price
                        // cena_osve and then to 0; for example cena null and cena_osve 1500 gives
                        // 1500, and both null gives 0.
                        rw["cena"] = cena.HasValue ? cena : ((cena_osve.HasValue) ? cena_osve : 0);
                        // Setting 1 shows the short column note, 2 the blob text decoded with the
                        // row's komprese and kodovani, and any other value leaves the note empty.
                        switch (ps["rozv_poznamka_v"])
                        {
                            case "1":
                                rw["poznamka"] = GetNullOrData.GetString(dr, "poznamka", string.Empty, true);
                                break;
                            case "2":
                                rw["poznamka"] = GetNullOrData.GetBlobString(dr, 11, string.Empty, true, GetNullOrData.GetInt16(dr, "komprese"), GetNullOrData.GetInt16(dr, "kodovani"));
                                break;
                            default:
                                rw["poznamka"] = string.Empty;
                                break;
                        }
                        rw["empty"] = false;
                        // 0 stands for no blob, the same convention Update_Vzdelavani uses for
                        // original_id_blobu.
                        rw["id_blobu"] = GetNullOrData.GetInt32(dr, "id_blobu", 0);
                        rw["kmen_str"] = GetNullOrData.GetString(dr, "kmen_str", string.Empty, true);
                        rw["str_nazev"] = GetNullOrData.GetString(dr, "str_nazev", string.Empty, true);
                        tbl.Rows.Add(rw);
                    }
                }
            }
            return tbl;
        }

        /// <summary>
        /// Vrací, jestli je vzdělávací akce, ke které patří daný záznam z dané tabulky, zamknuta.
        /// </summary>
        /// <param name="id">id záznamu</param>
        /// <param name="tabulka">hz_akce_plan, hz_hod_hla nebo hz_hod_roz</param>
        /// <returns>true = zamknuto</returns>
        public static bool VzdelavaniAkceZamknuto(int id, string tabulka)
        {
            // Each branch walks up to hz_akce_plan from the given table: a hz_hod_roz id goes
            // through idp to its header, and a header id goes through id_ha to the action. A
            // missing row or a null zamek_roz counts as 0, so only a stored 1 means locked, and an
            // unknown table name returns false.
            int? zavrena = 0;
            switch (tabulka)
            {
                case "hz_akce_plan":
                    zavrena = SqlPrikaz.ExecuteScalarInt16("SELECT zamek_roz FROM hz_akce_plan WHERE id = " + SqlPrikaz.ValueToString(id));
                    return (((int)1)== (zavrena ?? 0));
                case "hz_hod_hla":
                    zavrena = SqlPrikaz.ExecuteScalarInt16("SELECT a.zamek_roz FROM hz_hod_hla h INNER JOIN hz_akce_plan a ON a.id = h.id_ha WHERE h.id = " + SqlPrikaz.ValueToString(id));
                    return (((int)1) == (zavrena ?? 0));
                case "hz_hod_roz":
                    zavrena = SqlPrikaz.ExecuteScalarInt16("SELECT a.zamek_roz FROM hz_hod_roz r INNER JOIN hz_hod_hla h ON h.id = r.idp INNER JOIN hz_akce_plan a ON a.id = h.id_ha WHERE r.id = " + SqlPrikaz.ValueToString(id));
                    return (((int)1) == (zavrena ?? 0));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Nastaví příznak zamknuto pro řádky typu vyhodnocují (vždy celou akci vzdělávání)
        /// </summary>
        public static int VzdelavaniAkceZamknuto(int id_ha, bool zamknuto)
        {
            // Locks or unlocks the whole action at once, because every header and row finds its
            // lock through this one column; the return is what ExecuteNonQuery reports for the
            // update.
            return SqlPrikaz.ExecuteNonQuery("UPDATE hz_akce_plan SET zamek_roz = " + ((zamknuto == true) ? 1 : 0) + " WHERE id = " + SqlPrikaz.ValueToString(id_ha), true);
        }

        /// <summary>
        /// Vrací osobní číslo patřící k hlavičce hodnocení.
        /// </summary>
        /// <param name="id_hl">id hlavičky</param>
        public static decimal OsCisloFromHlavicka(int id_hl)
        {
            return (SqlPrikaz.ExecuteScalar<decimal>("SELECT os_cislo FROM hz_hod_hla h WHERE h.id = " + SqlPrikaz.ValueToString(id_hl)));
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public System.Data.DataTable Vzdelavani(int Id)
        {
            // Cache key from the header id and the current user's number; for example Id 42 and
            // user 1234 give hz_hod_roz_42_1234, so another header or another user forces a fresh
            // read.
            string kategorie
                = "hz_hod_roz_" + Id.ToString() + "_" + Globals.OsCisloAktUser.ToString();

            // On a match the very same DataTable instance is returned and the database is not read
            // again, so changes one caller makes to the table are seen by the next.
            if (zalVzdelavani != null && zalVzdelavani.TableName == kategorie)
                return zalVzdelavani;

            ParamsH ps = new ParamsH();

            // Same column layout as in SouhrnVzdelavani, so ordinal 11 is again b.informace for
            // GetBlobString.
            string sql =
                "SELECT h.idp, h.pc, h.cil, c.text_osve, h.zpusob, h.termin, h.rlz, " +
                    "h.datum, h.ind, h.kompetence, h.poznamka, b.informace, b2.kodovani, " +
                    "b2.komprese, h.id_blobu, h.id, h.schvaleno " +

                "FROM hz_hod_roz h " +
                    "LEFT OUTER JOIN sko_cisl c ON c.cislo = h.cil " +
                    "LEFT OUTER JOIN info_blob b ON h.id_blobu = b.id AND (b.pouziti = 50) " +
                    "LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id " +

                "WHERE idp = " + Id.ToString() +
                    " ORDER BY h.pc";

            DataTable tbl = new DataTable(kategorie);

            tbl.Columns.Add("id", typeof(int));
            tbl.Columns.Add("idp", typeof(int));
            tbl.Columns.Add("pc", typeof(int));
            tbl.Columns.Add("kompetence", typeof(System.String));
            tbl.Columns.Add("kompetence_nazev", typeof(System.String));
            tbl.Columns.Add("cil", typeof(System.String));
            tbl.Columns.Add("nazev", typeof(System.String));
            tbl.Columns.Add("zpusob", typeof(System.String));
            tbl.Columns.Add("termin", typeof(DateTime));
            tbl.Columns.Add("rlz", typeof(System.String));
            tbl.Columns.Add("datum", typeof(DateTime));
            tbl.Columns.Add("ind", typeof(short));
            tbl.Columns.Add("poznamka", typeof(System.String));
            tbl.Columns.Add("empty", typeof(bool));
            tbl.Columns.Add("id_blobu", typeof(int));

            tbl.Columns.Add("schvaleno", typeof(short));
            tbl.Columns.Add("schvaleno_text", typeof(System.String));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (dr.Read())
                {
                    DataRow rw = tbl.NewRow();
                    rw["id"] = GetNullOrData.GetDbInt32(dr, "id");
                    rw["idp"] = GetNullOrData.GetDbInt32(dr, "idp");
                    rw["pc"] = GetNullOrData.GetDbInt32(dr, "pc");
                    rw["kompetence"] = GetNullOrData.GetDbString(dr, "kompetence", true);
                    rw["cil"] = GetNullOrData.GetString(dr, "cil", string.Empty, true);
                    rw["nazev"] = GetNullOrData.GetStringPreklad(dr, "text_osve", string.Empty, true);
                    rw["zpusob"] = GetNullOrData.GetString(dr, "zpusob", string.Empty, true);
                    rw["termin"] = GetNullOrData.GetDbTDate(dr, "termin");
                    rw["rlz"] = GetNullOrData.GetString(dr, "rlz", string.Empty, true);
                    rw["datum"] = GetNullOrData.GetDbTDate(dr, "datum");
                    rw["ind"] = GetNullOrData.GetDbInt16(dr, "ind");
                    // The blob text wins over the column note whenever it is non-empty, whatever
                    // the setting. The setting then only chooses the length: 1 passes the text
                    // through Left(250), and 2 keeps it whole.
                    string sPoznamka = GetNullOrData.GetString(dr, "poznamka", string.Empty, true); 
                    string poz = GetNullOrData.GetBlobString(dr, 11, string.Empty, true, GetNullOrData.GetInt16(dr, "komprese"), GetNullOrData.GetInt16(dr, "kodovani"));
                    sPoznamka = (string.IsNullOrEmpty(poz) ? sPoznamka : poz);
        
                    switch (ps["rozv_poznamka_v"])
                    {
                        case "1":
                            rw["poznamka"] = (sPoznamka == null) ? null : sPoznamka.Left(250);
                            break;
                        case "2":
                            rw["poznamka"] = sPoznamka;
                            break;
                        default:
                            rw["poznamka"] = string.Empty;
                            break;
                    }
                    // Marks real rows so they can be told apart from the placeholder added below.
                    rw["empty"] = false;
                    rw["id_blobu"] = GetNullOrData.GetInt32(dr, "id_blobu", 0);

                    short? schvaleno = GetNullOrData.GetInt16(dr, "schvaleno");
                  
                    rw["schvaleno"] = GetNullOrData.GetDbInt16(dr, "schvaleno");
                    rw["schvaleno_text"] = (schvaleno.HasValue ? ((int?)schvaleno == 1 ? ReadGlobalResource.ZmenaTextu("[%Schváleno%]") : ReadGlobalResource.ZmenaTextu("[%Zamítnuto%]")) : "");

                    tbl.Rows.Add(rw);
                }
            }

            // A header with no rows still yields one row with empty = true, so a bound grid has
            // something to show and can recognise it as a placeholder.
            if (tbl.Rows.Count == 0)
            {
                DataRow rw = tbl.NewRow();
                rw["empty"] = true;
                tbl.Rows.Add(rw);
            }

            // The finished table, including a placeholder-only one, becomes the cached result for
            // the key above.
            zalVzdelavani = tbl;

            return tbl;
        }

        /// <summary>
        /// Uloží změny vzdělávací aktivity bez vrácení chybové zprávy.
        /// </summary>
        public static int Update_Vzdelavani(string kompetence, string cil, DateTime? termin, string poznamka, string zpusob, int original_id, int original_idp, string original_cil, string original_poznamka, int original_id_blobu)
        {
            // The error text is thrown away, so a refused or locked edit is seen by this caller
            // only as a return of 0.
            string error = "";
            return Update_Vzdelavani(kompetence, cil, termin, poznamka, zpusob, original_id, original_idp, original_cil, original_poznamka, original_id_blobu, out error);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static int Update_Vzdelavani(string kompetence, string cil, DateTime? termin, string poznamka, string zpusob, int original_id, int original_idp, string original_cil, string original_poznamka, int original_id_blobu, out string error)
        {
            error = "";
            int ret = 0;
            // Each text input passes through InputChecker.Text with a field label before any other
            // use.
            cil = InputChecker.Text(cil, "Cíl");
            poznamka = InputChecker.Text(poznamka, "Poznámka");
            zpusob = InputChecker.Text(zpusob, "Způsob");
            original_cil = InputChecker.Text(original_cil, "original Cíl");
            original_poznamka = InputChecker.Text(original_poznamka, "original Poznámka");

            // 0 means the row has no blob yet; null lets SaveTextToInfoBlob create one and hand
            // back its id.
            int? id_blobu = (original_id_blobu != 0 ? (int?)original_id_blobu : null);

            ParamsH ps = new ParamsH();

            cil = (cil == null ? cil : cil.Trim());
            original_cil = (original_cil == null ? original_cil : original_cil.Trim());
            // An empty note becomes null before trimming, so a note of only spaces ends as an
            // empty string after the trim, not null.
            poznamka = (poznamka == "" ? null : poznamka);
            poznamka = (poznamka == null ? null : poznamka.Trim());
            DateTime? datum_od, datum_do;

            // Fills datum_od and datum_do for the header; they are used only when pozadav_funk is
            // updated below.
            getPlatnotPristiAkce(original_idp, out datum_od, out datum_do);

            string cislo_dddw = ps["rozv_cislo_dddw"];
            // With both target and note empty nothing is checked or written, and the method
            // returns 0 with error still empty.
            if (!string.IsNullOrEmpty(cil) || !string.IsNullOrEmpty(poznamka))
            {
                // Counts other rows under the same header with the same target, leaving out the
                // edited row itself; this feeds the duplicate check of setting 1.
                string sql = "SELECT COUNT(*) FROM hz_hod_roz WHERE (idp = " + original_idp.ToString() + ") AND (cil = " + SqlPrikaz.ValueToString(cil) + ") AND (id <> " + SqlPrikaz.ValueToString(original_id) + ")";

                // rozv_cislo_dddw chooses the rule: 0 needs a target or a note, 1 needs a target
                // not yet used on another row of this header, and 2 needs both target and note.
                // Because && binds tighter than ||, the middle part reads as setting 1 and (target
                // set and count 0), so the count query runs only for setting 1 with a non-empty
                // target. Example: setting 1 with a target already on another row gives count 1,
                // and the edit is refused.
                if (( (cislo_dddw == "0") && (!string.IsNullOrEmpty(cil) || !string.IsNullOrEmpty(poznamka))) ||
                        (cislo_dddw == "1") && ((!string.IsNullOrEmpty(cil) && SqlPrikaz.ExecuteScalarInt32(sql) == 0)) ||
                        ((cislo_dddw == "2") && !(string.IsNullOrEmpty(cil) || string.IsNullOrEmpty(poznamka))))
                {
                    // original_idp is a header id, so the lock is looked up through that header's
                    // action.
                    if (!VzdelavaniAkceZamknuto(original_idp, "hz_hod_hla"))
                    {
                        // The blob is written before the UPDATE because SaveTextToInfoBlob can
                        // assign id_blobu through ref, and that id has to be stored in the row;
                        // usage 50 matches the read joins.
                        if ((id_blobu != null) || (ps["rozv_poznamka_v"] == "2"))
                        {
                            // je třeba změnit poznámku
                            SqlPrikaz.SaveTextToInfoBlob(ref id_blobu, Globals.OsCislo, Globals.OsCisloPomer.CisloPom, 50, null, null, poznamka, true, null, null, null, true);
                        }

                        // A missing term is written as a literal NULL, and the same string is
                        // reused for pozadav_funk below.
                        string termin_s = (termin == null ? "NULL" : SqlPrikaz.DateTimeToString(termin));
                        // The column keeps Left(250) of the note while the full text sits in the
                        // blob. Resetting schvaleno to NULL means any edit drops an earlier
                        // approval or rejection.
                        ret = SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_roz SET cil = " + SqlPrikaz.ValueToString(cil) + 
                            ", termin = " + termin_s + 
                            ", poznamka = " + SqlPrikaz.ValueToString((poznamka == null) ? null : poznamka.Left(250)) + 
                            ", zpusob = " + SqlPrikaz.ValueToString(zpusob) + 
                            ", id_blobu = " + SqlPrikaz.ValueToString(id_blobu) +
                             ", schvaleno = NULL" +
                            " WHERE id = " + SqlPrikaz.ValueToString(original_id), true);

                        // With rozv_do_vzdelavani 0 the linked pozadav_funk record is kept in
                        // step: druh 9, id_ext_vazby equal to this row's id, and the current
                        // user's os_cislo. It is matched by the old target, where an empty old
                        // target matches c_skol null or ''.
                        if (ps["rozv_do_vzdelavani"] == "0")
                        {

                            if (string.IsNullOrEmpty(cil)) // Pokud se vymaže Cíl ve vzdělávacím plánu, tak vymazat i vazbu do Pož. na int. výuku
                            {

                                SqlPrikaz.ExecuteNonQuery(
                                "DELETE pozadav_funk " +
                                    "WHERE (" + (string.IsNullOrEmpty(original_cil) ? "c_skol IS NULL OR c_skol = ''" : "c_skol = " + SqlPrikaz.ValueToString(original_cil)) + ") " +
                                        "AND (os_cislo = " + Globals.OsCislo.ToString() + ") " +
                                        "AND (id_ext_vazby = " + original_id.ToString() + ") " +
                                        "AND (druh = 9)", true);
                            }
                            else
                            {
                                // Otherwise the linked record gets the new target, the term and
                                // the dates from getPlatnotPristiAkce, and new_ref is set to 1.
                                SqlPrikaz.ExecuteNonQuery(
                                    "UPDATE pozadav_funk SET " +
                                        "c_skol = " + SqlPrikaz.ValueToString(cil) + ", " +
                                        "termin = " + termin_s + ", " +
                                        "datum_od = " + SqlPrikaz.ValueToString(datum_od) + ", " +
                                        "datum_do = " + SqlPrikaz.ValueToString(datum_do) + ", " +
                                        "new_ref = 1 " +
                                        "WHERE (" + (string.IsNullOrEmpty(original_cil) ? "c_skol IS NULL OR c_skol = ''" : "c_skol = " + SqlPrikaz.ValueToString(original_cil)) + ") " +
                                            "AND (os_cislo = " + Globals.OsCislo.ToString() + ") " +
                                            "AND (id_ext_vazby = " + original_id.ToString() + ") " +
                                            "AND (druh = 9)", true);
                            }
                        }
                    }
                    else error += ReadGlobalResource.ZmenaTextu("[%Vzdělávací akce je zamknuta, nelze ji editovat%]");
                }
                else
                {
                    // někde chyba
                    if (cislo_dddw == "0")
                    {
                        if (string.IsNullOrEmpty(cil) && string.IsNullOrEmpty(poznamka))
                        {
                            error += ReadGlobalResource.ZmenaTextu("[%Musí být vyplněna vzdělávací aktivita nebo poznámka/upřesnění%]");
                        }
                    }
                    else if (cislo_dddw == "1")
                    {
                        // The first branch repeats the success condition and adds no message; the
                        // duplicate count may run a second time in the last branch.
                        if (!string.IsNullOrEmpty(cil) && SqlPrikaz.ExecuteScalarInt32(sql) == 0)
                        {
                            // Všechno ok
                        }
                        else if (string.IsNullOrEmpty(cil))
                        {
                            error += ReadGlobalResource.ZmenaTextu("[%Musí být vyplněna vzdělávací aktivita%]");
                        }
                        else if (SqlPrikaz.ExecuteScalarInt32(sql) != 0)
                        {
                            error += ReadGlobalResource.ZmenaTextu("[%Vybraná vzdělávací aktivita je již uložena%]");
                        }
                    }
                    else if (cislo_dddw == "2")
                    {
                        // Message when setting 2 is missing either the target or the note.
                        if (string.IsNullOrEmpty(cil) || string.IsNullOrEmpty(poznamka))
                        {
                            error += ReadGlobalResource.ZmenaTextu("[%Musí být vyplněna vzdělávací aktivita a poznámka/upřesnění%]");
                        }
                    }
                }
            }
         
            // ret is the affected row count of the hz_hod_roz update, or 0 when nothing was saved;
            // error carries the reason text when the edit was refused.
            return ret;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update_Vzdelavani_Cena(int id, decimal? cena)
        {
            // A locked action skips the change silently, and with no return value the caller
            // cannot tell it was skipped. If cena ends up null in the row, SouhrnVzdelavani shows
            // cena_osve or 0 instead.
            if (!VzdelavaniAkceZamknuto(id, "hz_hod_roz"))
                SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_roz SET cena = " + SqlPrikaz.ValueToString(cena) + " WHERE id = " + SqlPrikaz.ValueToString(id), true);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static void Update_Vzdelavani_Schvaleno(int id, short? schvaleno)
        {
            // Same lock guard as the price. The stored value drives schvaleno_text in both read
            // methods, where 1 means approved and any other non-null value rejected, and a later
            // Update_Vzdelavani resets it to NULL.
            if (!VzdelavaniAkceZamknuto(id, "hz_hod_roz"))
                SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_roz SET schvaleno = " + SqlPrikaz.ValueToString(schvaleno) + " WHERE id = " + SqlPrikaz.ValueToString(id), true);
        }
    }
}
