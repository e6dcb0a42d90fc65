/*
 * Supplies data-object methods for an evaluation's goals, criteria and verbal ratings, all working
 * on SQL text built by string concatenation. Cisel_Cile_Krit and Cisel_Celkove build lookup tables
 * and keep the last one in the instance fields zalKritCile and zalCiselCelk, whose table name
 * serves as the cache key. Update_cile and Delete_cile act on up to two hz_hod_cil rows per call,
 * one per sta_edt pass, choosing between original_pc and original_pc_join. Slovni and
 * CelkoveHodnoceni read hz_hod_slo, and CelkoveHodnoceni can merge the rows of both sta_edt values
 * into one row per pozadavek. Every reader is closed and disposed in a finally block.
 */
using System;
using System.Data;
using System.ComponentModel;

namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {
        /// <summary>
        /// Builds the goal/criterion lookup for one evaluation, narrowed by the cile_ciselnik_o
        /// parameter, and reuses the last table built on this instance when the same arguments and
        /// user ask again.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Cisel_Cile_Krit(int Id, int? Druh, bool jen_pouzivane)
        {
            // The cache key holds every input plus the current user, so a change of any of them
            // forces a reload. For example, Id 5, Druh null, jen_pouzivane true and user 42 give
            // "hod_krit_5_null_True_42".
            string cislo = "hod_krit_" + Id.ToString() + "_" + (Druh == null ? "null" : Druh.ToString()) + "_" + jen_pouzivane.ToString () + "_" + Globals.OsCisloAktUser.ToString();
            // pokud je tabulka již nastavena a pamatuje si to samé co se požaduje nastavit, nebudu znova načítat
            if (zalKritCile != null && zalKritCile.TableName == cislo)
            {
                // Returns the cached DataTable itself, so a caller that edits it also changes what
                // later calls receive.
                return zalKritCile;
            }
            else
            {
                // Collects the distinct goal numbers already used on this evaluation, filtered by
                // type only when Druh is given. GROUP BY yields one row per cil.
                string dotaz = "SELECT cil FROM hz_hod_cil WHERE idp = " + Id.ToString() + " ";
                if (Druh != null)
                    dotaz += "AND druh = " + Druh.ToString() + " ";
                dotaz += "GROUP BY cil";
                System.Data.IDataReader rdr1 = null;
                string cile = null;
                try
                {
                    rdr1 = Data.SqlPrikaz.ExecuteReader(dotaz, null);
                    while (rdr1.Read())
                    {
                        // Null goals are skipped. With no usable rows, cile stays null and the "OR
                        // cislo IN" clauses below are left out.
                        int? cil = Data.GetNullOrData.GetInt32(rdr1, 0);
                        if (cil != null)
                            cile += cil.ToString() + ", ";
                    }
                }
                finally
                {
                    if (rdr1 != null)
                    {
                        if (!rdr1.IsClosed) rdr1.Close();
                        rdr1.Dispose();
                    }
                }
                // Drops the trailing ", " separator, so "3, 7, " becomes "3, 7".
                cile = cile != null ? cile.Substring(0, cile.Length - 2) : null;

                ParamsH parH = new ParamsH();
                string zknv = "";

                // "1" narrows the catalogue by the work structures of the user's current
                // employments, "2" narrows it by their current work places, and any other value,
                // including null, applies no such narrowing.
                switch (parH["cile_ciselnik_o", null])
                {
                    case "1": // parametr ciselnik cílů a kritérií SLUŽBA
                        string sla = "";
                        System.Data.IDataReader rdr2 = null;
                        try
                        {
                            // An employment counts as current when it started on or before today
                            // and has no end date or ends today or later.
                            rdr2 = Data.SqlPrikaz.ExecuteReader("SELECT prac_str FROM prac_pom WHERE os_cislo = " + Globals.OsCisloAktUser.ToString() + " AND datum_nastupu <= " + Data.SqlPrikaz.ValueToString(DateTime.Today) + " AND ( datum_ukonc >= " + Data.SqlPrikaz.ValueToString(DateTime.Today) + " OR datum_ukonc IS NULL )", null);
                            while (rdr2.Read())
                                sla = sla + Data.SqlPrikaz.ValueToString(Data.GetNullOrData.GetString(rdr2, 0, string.Empty, true)) + " , ";
                        }
                        finally
                        {
                            if (rdr2 != null)
                            {
                                if (!rdr2.IsClosed) rdr2.Close();
                                rdr2.Dispose();
                            }
                        }
                        // Cuts the trailing " , " (three characters). With no employments the list
                        // becomes the literal NULL, so "str IN (NULL)" matches nothing and only
                        // items with no str, plus goals already in use, remain.
                        sla = sla != "" ? sla.Substring(0, sla.Length - 3) : "NULL";
                        zknv = "SELECT cislo, nazev FROM hod_krit WHERE (( str IN (" + sla + ") OR str IS NULL ) ";
                        // Goals already recorded on the evaluation are kept even when they lie
                        // outside the user's structures, so existing rows still find their entry
                        // in the list.
                        if (cile != null)
                            zknv += "OR cislo IN ( " + cile + " ) ";
                        zknv += ")";

                        if (jen_pouzivane)
                        {
                            // Hides items marked 'n' while keeping those with no flag. For one
                            // customer, only items with typ_cilu 0 are kept as well.
                            zknv += "AND (pouzivano <> 'n' OR pouzivano IS NULL) ";
                            if (Zakaznik.IsCurrent("PELRONO"))
                            {
                                zknv += "AND typ_cilu = 0 ";
                            }
                        }
                        zknv += "ORDER BY nazev";
                        break;

                    case "2": // parametr ciselnik cílů a kritérií PRACOVNÍ MÍSTO
                        string kk = "";
                        System.Data.IDataReader rdr3 = null;
                        try
                        {
                            // Besides the employment being current, the work place itself must be
                            // valid today by its own datum_od/datum_do, and open ends count as
                            // valid.
                            rdr3 = Data.SqlPrikaz.ExecuteReader(
                                "SELECT m.id_pracmist FROM prac_pom p, prac_mist m WHERE p.id_pracmist = m.id_pracmist AND p.os_cislo = " + Globals.OsCisloAktUser.ToString() + " AND p.datum_nastupu <= " + Data.SqlPrikaz.ValueToString(DateTime.Today) + " AND ( p.datum_ukonc >= " + Data.SqlPrikaz.ValueToString(DateTime.Today) + " OR p.datum_ukonc IS NULL ) AND ( m.datum_od <= " + Data.SqlPrikaz.ValueToString(DateTime.Today) + " OR m.datum_od IS NULL ) AND ( m.datum_do >= " + Data.SqlPrikaz.ValueToString(DateTime.Today) + " OR m.datum_do IS NULL )",
                                null
                                );
                            while (rdr3.Read())
                                kk = kk + Data.GetNullOrData.GetInt32(rdr3, 0, 0).ToString() + " , ";
                        }
                        finally
                        {
                            if (rdr3 != null)
                            {
                                if (!rdr3.IsClosed) rdr3.Close();
                                rdr3.Dispose();
                            }
                        }
                        // Same trimming and empty-list fallback as for the structure list.
                        kk = kk != "" ? kk.Substring(0, kk.Length - 3) : "NULL";
                        zknv = "SELECT cislo, nazev FROM hod_krit WHERE (( id_pracmist IN (" + kk + ") OR id_pracmist IS NULL ) ";
                        if (cile != null)
                            zknv += "OR cislo IN ( " + cile + " ) ";
                        zknv += ")";

                        if (jen_pouzivane)
                        {
                            zknv += "AND (pouzivano <> 'n' OR pouzivano IS NULL) ";
                            if (Zakaznik.IsCurrent("PELRONO"))
                            {
                                zknv += "AND typ_cilu = 0 ";
                            }
                        }
                        zknv += "ORDER BY nazev";
                        break;

                    default:
                        // "1=1" lets the optional AND clauses below be appended without a check
                        // for whether a WHERE condition already exists.
                        zknv = "SELECT cislo, nazev FROM hod_krit WHERE 1=1 ";

                        if (jen_pouzivane)
                        {
                            zknv += "AND (pouzivano <> 'n' OR pouzivano IS NULL) ";
                            if (Zakaznik.IsCurrent("PELRONO"))
                            {
                                zknv += "AND typ_cilu = 0 ";
                            }
                        }
                        zknv += "ORDER BY nazev";
                        break;
                }

                // The table is named after the cache key so the TableName comparison above can
                // recognise it on the next call.
                DataTable tAtribHod = new DataTable(cislo);
                tAtribHod.Columns.Add("cislo", typeof(int));
                tAtribHod.Columns.Add("nazev", typeof(System.String));
                System.Data.IDataReader rdr4 = null;
                try
                {
                    rdr4 = Data.SqlPrikaz.ExecuteReader(zknv, null);
                    while (rdr4.Read())
                    {
                        DataRow r = tAtribHod.NewRow();
                        r["cislo"] = Data.GetNullOrData.GetDbInt32(rdr4, "cislo");
                        r["nazev"] = Data.GetNullOrData.GetString(rdr4, "nazev", string.Empty, true);
                        tAtribHod.Rows.Add(r);
                    }
                }
                finally
                {
                    if (rdr4 != null)
                    {
                        if (!rdr4.IsClosed) rdr4.Close();
                        rdr4.Dispose();
                    }
                }
                // When nothing matches, a single row with 0 and an empty name is added so the list
                // is never empty.
                if (tAtribHod.Rows.Count == 0)
                {
                    DataRow r = tAtribHod.NewRow();
                    r["cislo"] = 0;
                    r["nazev"] = "";
                    tAtribHod.Rows.Add(r);
                }
                // For every customer except one, a final row with a null cislo and a marker text
                // is appended. Callers can tell this row from real items by its DBNull number.
                if (!Zakaznik.IsCurrent("PELRONO"))
                {
                    DataRow r_add = tAtribHod.NewRow();
                    r_add["cislo"] = DBNull.Value;
                    r_add["nazev"] = ("------ [%přidat nový cíl do číselníku%] ------");
                    tAtribHod.Rows.Add(r_add);
                }

                // The cache is replaced only after the table is fully built. A failing query
                // throws before this point and leaves the previous cache in place.
                zalKritCile = tAtribHod;
                return tAtribHod;
            }
        }

        /// <summary>
        /// Forwards to the full overload with original_typ_cilu 0.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public void Update_cile(int cil, string text, int vaha, decimal? hodnota, int hodnoceni, int hodnoceni_join, DateTime? termin, string zdroj, string poznamka, string poznamka_join, string kroky, string ocek_vystup,
                                int original_idp, int original_druh, int original_pc, short sta_edt, int? original_pc_join)
        {
            this.Update_cile(cil, text, vaha, hodnota, hodnoceni, hodnoceni_join, termin, zdroj, poznamka, poznamka_join, kroky, ocek_vystup, original_idp, original_druh, original_pc, sta_edt, original_pc_join, 0);
        }
        /// <summary>
        /// Updates a goal on one or two hz_hod_cil rows after cleaning the inputs and running a
        /// duplicate check. The two rows are the one of the edited sta_edt and its counterpart
        /// named by original_pc_join.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public void Update_cile(int cil, string text, int vaha, decimal? hodnota, int hodnoceni, int hodnoceni_join, DateTime? termin, string zdroj, string poznamka, string poznamka_join, string kroky, string ocek_vystup,
                                int original_idp, int original_druh, int original_pc, short sta_edt, int? original_pc_join, short original_typ_cilu)
        {
            ParamsH parH = new ParamsH();
            // The blob length limit comes from a global parameter through Convert.ToInt16, so a
            // non-numeric value or one above 32767 throws before anything is saved.
            int maxBlob = Convert.ToInt16(Parametry.ParametrCti("MaxBlobPoznamka"));
            // Null becomes "". Longer text is cut to 250 characters first and trimmed afterwards,
            // so a 300-character input keeps its first 250 characters minus any edge spaces.
            text = text == null ? "" : text.Substring(0, text.Length > 250 ? 250 : text.Length).Trim();
            ocek_vystup = ocek_vystup == null ? "" : ocek_vystup.Substring(0, ocek_vystup.Length > 250 ? 250 : ocek_vystup.Length).Trim();
            kroky = kroky == null ? "" : kroky.Substring(0, kroky.Length > maxBlob ? maxBlob : kroky.Length).Trim();
            // In mode "2" the note goes to a blob and may reach maxBlob characters. Otherwise it
            // is cut to 250 characters and passed through InputChecker. In both cases a null note
            // stays null.
            switch (parH["cile_poznamka_v", null])
            {
                case "2":
                    poznamka = poznamka?.Substring(0, poznamka.Length > maxBlob ? maxBlob : poznamka.Length).Trim(); // pokud je poznámkové pole velké
                    break;

                default :
                    poznamka = poznamka?.Substring(0, poznamka.Length > 250 ? 250 : poznamka.Length).Trim();
                    poznamka = AlriDor.Security.InputChecker.Text(poznamka, "Poznámka");
                    break;
            }
            // Clamps the value to ±999999.99 and rounds it to 2 places with banker's rounding. For
            // example, 12.345 becomes 12.34, 12.355 becomes 12.36, and -2000000 becomes
            // -999999.99. Null stays null.
            hodnota = hodnota == null ? (decimal?)null : (hodnota > (Decimal)999999.99 | hodnota < (Decimal)(-999999.99) ? (hodnota > (Decimal)0 ? (Decimal)999999.99 : (Decimal)(-999999.99)) : Decimal.Round((Decimal)hodnota, 2, MidpointRounding.ToEven));
            text = AlriDor.Security.InputChecker.Text(text, "Text cile");
            ocek_vystup = AlriDor.Security.InputChecker.Text(ocek_vystup, 250, "Očekávaný výstup");
            kroky = AlriDor.Security.InputChecker.Text(kroky, maxBlob, "Kroky vedoucí k dosažení cíle");

            // Counts other goals (different pc) with sta_edt 2 in the same evaluation and type
            // that would duplicate this one. When cile_cil_dddw, read for this evaluation's
            // GetIdHa key, is "0", duplicates are matched by goal number, otherwise by text.
            int? pocet = Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM hz_hod_cil WHERE (idp = " + original_idp.ToString() + ") AND (druh = " + original_druh.ToString() + ") AND (pc <> " + Data.SqlPrikaz.ValueToString(original_pc) + ") AND (sta_edt = 2) AND " +
                                                              (parH["cile_cil_dddw", GetIdHa(original_idp)] == "0" ? "(cil = " + cil.ToString() + ")" : " (text = " + Data.SqlPrikaz.ValueToString(text) + ")"));

            // The update runs when there is no duplicate, the goal has text or a number, and
            // original_pc is not negative, or else whenever original_pc_join is not negative. A
            // null count or a null original_pc_join makes its part false, so with one duplicate
            // and no join row nothing is written and no error is raised.
            if ((pocet == 0 & (text != "" | cil != 0) & original_pc >= 0) | original_pc_join >= 0)
            {
                // Two passes. When druh is 1, pass i targets the row with sta_edt i; for any other
                // druh both passes target sta_edt 2. The pass equal to sta_edt uses original_pc,
                // hodnoceni and poznamka, and the other pass uses the _join values. For example,
                // with druh 1 and sta_edt 2, pass 1 updates sta_edt 1 at pc = original_pc_join.
                for (short i = 1; i <= 2; i++)
                {
                    int? id_poznamky = null;
                    if (parH["cile_poznamka_v", null] == "2")
                    {
                        // Reads the row's current note blob id and hands it by ref to
                        // SaveTextToInfoBlob. Whatever id the call leaves in the variable is what
                        // the UPDATE below stores.
                        id_poznamky = Data.SqlPrikaz.ExecuteScalarInt32("SELECT id_poznamky FROM hz_hod_cil WHERE ( druh = " + original_druh.ToString() + " ) AND ( idp = " + original_idp.ToString() + " ) AND ( sta_edt = " + ((original_druh == 1) ? i.ToString() : "2") + " ) AND ( pc = " + Data.SqlPrikaz.ValueToString((sta_edt == i) ? original_pc : original_pc_join) + " )");

                        Data.SqlPrikaz.SaveTextToInfoBlob(ref id_poznamky, Globals.OsCislo, Globals.OsCisloPomer.CisloPom, 7, null, null, (sta_edt == i) ? poznamka : poznamka_join, true);
                    }

                    // The steps text is handled the same way. Unlike the note, both rows receive
                    // the same kroky.
                    Int32? id_kroky = Data.SqlPrikaz.ExecuteScalarInt32("SELECT id_kroky FROM hz_hod_cil WHERE ( druh = " + original_druh.ToString() + " ) AND ( idp = " + original_idp.ToString() + " ) AND ( sta_edt = " + ((original_druh == 1) ? i.ToString() : "2") + " ) AND ( pc = " + Data.SqlPrikaz.ValueToString((sta_edt == i) ? original_pc : original_pc_join) + " )");
                    Data.SqlPrikaz.SaveTextToInfoBlob(ref id_kroky, Globals.OsCislo, Globals.OsCisloPomer.CisloPom, 60, null, null, kroky, true);

                    // Goal number, text, weight, value, deadline, steps and expected output are
                    // shared by both rows. Only the rating and the note differ per pass.
                    string cmd = "UPDATE hz_hod_cil SET cil = " + cil.ToString() + ", text = " + Data.SqlPrikaz.ValueToString(text) + ", vaha = " + vaha.ToString() + ", hodnoceni = " + ((sta_edt == i) ? hodnoceni.ToString() : hodnoceni_join.ToString()) + ", hodnota = " + Data.SqlPrikaz.ValueToString(hodnota) + ", termin = " + Data.SqlPrikaz.DateTimeToString(termin) + ", id_kroky = " + Data.SqlPrikaz.ValueToString(id_kroky) + ", ocek_vystup = " + Data.SqlPrikaz.ValueToString(ocek_vystup);

                    // Mode "1" stores the note inline in hz_hod_cil and writes SQL null for a null
                    // note.
                    if (parH["cile_poznamka_v", null] == "1")
                        cmd += ", poznamka = " + (((sta_edt == i) ? poznamka : poznamka_join) == null ? "null" : Data.SqlPrikaz.ValueToString((sta_edt == i) ? poznamka : poznamka_join));

                    if (parH["cile_poznamka_v", null] == "2")
                        cmd += ", id_poznamky = " + (id_poznamky == null ? "null" : id_poznamky.ToString());

                    // This WHERE clause repeats the one used for the blob-id lookups, so the ids
                    // read and the row updated belong to the same record.
                    cmd += " WHERE ( druh = " + original_druh.ToString() +" ) AND ( idp = " + original_idp.ToString() + " ) AND ( sta_edt = " + ((original_druh == 1) ? i.ToString() : "2") + " ) AND ( pc = " + Data.SqlPrikaz.ValueToString((sta_edt == i) ? original_pc : original_pc_join) + " )";
                    // Each pass runs as its own statement.
                    Data.SqlPrikaz.ExecuteNonQuery(cmd, true);
                }
            }
        }

        /// <summary>
        /// Forwards to the full overload with original_typ_cilu 0.
        /// </summary>
        public static void Delete_cile(int original_idp, int original_druh, int original_pc, int original_pc_join, short sta_edt)
        {
            Delete_cile(original_idp, original_druh, original_pc, original_pc_join, 0, sta_edt);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public static void Delete_cile(int original_idp, int original_druh, int original_pc, int original_pc_join, short original_typ_cilu, short sta_edt)
        {
            // Deletes when either key is not negative. It uses the same two-pass mapping of
            // sta_edt and pc as Update_cile, so one call can remove both a row and its
            // counterpart.
            if (original_pc >= 0 | original_pc_join >= 0)
            {
                for (short i = 1; i <= 2; i++)
                {
                    Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM hz_hod_cil WHERE ( druh = " + original_druh.ToString() + " ) AND ( idp = " + original_idp.ToString() + " ) AND ( ( ( sta_edt = " + ((original_druh == 1) ? i.ToString() : "2") + " ) AND ( pc = " + Data.SqlPrikaz.ValueToString((sta_edt == i) ? original_pc : original_pc_join) + " ) ) )", true);
                }
            }
        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable Slovni(int Id, short sta_edt)
        {
            // Loads the druh 1 verbal ratings of one sta_edt together with their catalogue
            // entries. The pouziti condition sits inside the LEFT JOIN, so rows without a matching
            // blob are still returned with a null text.
            string cmdtext = "SELECT h.idp, h.pc, h.pozadavek, b.informace, c.vyznam, c.popis FROM hz_cis_slovni c, hz_hod_slo h LEFT OUTER JOIN info_blob b ON h.id_blobu = b.id AND ( b.pouziti = 10 ) WHERE h.pozadavek = c.cislo AND idp = " + Id.ToString() + " AND h.sta_edt = " + sta_edt.ToString() + " AND h.druh = 1 ORDER BY c.vyznam";

            DataTable t = new DataTable("hz_hod_slo");
            // idp and pc are declared Int64 but filled from Int32 reads. DataRow widens the values
            // on assignment.
            t.Columns.Add("idp", typeof(System.Int64));
            t.Columns.Add("pc", typeof(System.Int64));
            t.Columns.Add("pozadavek", typeof(int));
            t.Columns.Add("poznamka", typeof(System.String));
            t.Columns.Add("vyznam", typeof(System.String));
            t.Columns.Add("popis", typeof(System.String));
            System.Data.IDataReader rdr = null;
            try
            {
                rdr = Data.SqlPrikaz.ExecuteReader(cmdtext, null);
                while (rdr.Read())
                {
                    DataRow r = t.NewRow();
                    r["idp"] = Data.GetNullOrData.GetDbInt32(rdr, "idp");
                    r["pc"] = Data.GetNullOrData.GetDbInt32(rdr, "pc");
                    r["pozadavek"] = Data.GetNullOrData.GetDbInt32(rdr, "pozadavek");
                    // Ordinal 3 is b.informace in the SELECT list, so reordering that list changes
                    // which column lands in poznamka.
                    r["poznamka"] = Data.GetNullOrData.GetDbBlobString(rdr, 3, true);
                    r["vyznam"] = Data.GetNullOrData.GetString(rdr, "vyznam", string.Empty, true);
                    r["popis"] = Data.GetNullOrData.GetString(rdr, "popis", string.Empty, true);
                    t.Rows.Add(r);
                }
            }
            finally
            {
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr.Dispose();
                }
            }
            // Static and uncached, so every call queries the database again.
            return t;
        }

        /// <summary>
        /// Loads the druh 2 overall ratings. When sloucit is true, rows of every sta_edt are read
        /// and merged: the values of the requested sta_edt go to the plain columns and those of any
        /// other sta_edt go to the _join columns of the same row.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable CelkoveHodnoceni(int Id, short sta_edt, bool sloucit)
        {
            // ORDER BY h.pozadavek keeps all rows of one requirement adjacent, which the merging
            // loop depends on.
            string cmdtext = "SELECT h.idp, h.pc, h.pozadavek, c.vyznam, c.popis, h.hodnoceni, st.poradi_stupne AS hodnota, st.popis_stupne, h.priznak, h.sta_edt, h.druh, b.informace FROM hz_cis_slovni c, hz_hod_slo h LEFT OUTER JOIN hz_cis_stupne_slo st ON h.hodnoceni = st.id_stupne_slo LEFT OUTER JOIN info_blob b ON h.id_blobu = b.id AND ( b.pouziti = 10 ) WHERE h.pozadavek = c.cislo AND idp = " + Id.ToString() + (sloucit ? "" : " AND h.sta_edt = " + sta_edt.ToString()) + " AND h.druh = 2 ORDER BY h.pozadavek";

            DataTable t = new DataTable("hz_hod_slo");
            t.Columns.Add("idp", typeof(System.Int64));
            t.Columns.Add("pc", typeof(System.Int64));
            t.Columns.Add("pc_join", typeof(System.Int64));
            t.Columns.Add("druh", typeof(int));
            t.Columns.Add("sta_edt", typeof(int));
            t.Columns.Add("sta_edt_join", typeof(int));
            t.Columns.Add("pozadavek", typeof(int));
            t.Columns.Add("vyznam", typeof(System.String));
            t.Columns.Add("popis", typeof(System.String));
            t.Columns.Add("hodnoceni", typeof(int));
            t.Columns.Add("hodnoceni_join", typeof(int));
            t.Columns.Add("hodnota", typeof(int));
            t.Columns.Add("hodnota_join", typeof(int));
            t.Columns.Add("popis_stupne", typeof(System.String));
            t.Columns.Add("popis_stupne_join", typeof(System.String));
            t.Columns.Add("poznamka", typeof(System.String));
            t.Columns.Add("poznamka_join", typeof(System.String));
            t.Columns.Add("priznak", typeof(int));
            t.Columns.Add("priznak_join", typeof(int));
            t.Columns.Add("p_order", typeof(int));
            System.Data.IDataReader rdr = null;
            try
            {
                rdr = Data.SqlPrikaz.ExecuteReader(cmdtext, null);
                // r holds the row being built. It is added to the table only when a different
                // pozadavek arrives or after the loop ends.
                DataRow r = null;
                while (rdr.Read())
                {
                    DataRow r1 = null;

                    int ihodp = Data.GetNullOrData.GetInt32(rdr, "pozadavek", 0);
                    // Example with sta_edt 1 and reader rows (4, sta 1), (4, sta 2), (5, sta 1):
                    // two table rows result, requirement 4 with both halves filled and requirement
                    // 5 with only the plain half. A third row for the same requirement would
                    // overwrite one half.
                    if (r != null && Data.GetNullOrData.GetInt32(r["pozadavek"]) == ihodp)
                    {
                        r1 = r;
                    }
                    else
                    {
                        if (r != null) t.Rows.Add(r);
                        r1 = t.NewRow();
                    }
                    r1["idp"] = Data.GetNullOrData.GetDbInt32(rdr, "idp");
                    r1["pc"] = Data.GetNullOrData.GetDbInt32(rdr, "pc");
                    r1["druh"] = Data.GetNullOrData.GetDbInt32(rdr, "druh");
                    r1["pozadavek"] = ihodp;
                    r1["vyznam"] = Data.GetNullOrData.GetString(rdr, "vyznam", string.Empty, true);
                    r1["popis"] = Data.GetNullOrData.GetString(rdr, "popis", string.Empty, true);
                    // A null sta_edt reads as 0, so unless 0 was requested such a row fills the
                    // _join half.
                    int irdrsosta = Data.GetNullOrData.GetInt32(rdr, "sta_edt", 0);
                    if (irdrsosta == sta_edt)
                    {
                        r1["pc"] = Data.GetNullOrData.GetDbInt32(rdr, "pc");
                        r1["sta_edt"] = irdrsosta;
                        r1["hodnoceni"] = Data.GetNullOrData.GetDbInt32(rdr, "hodnoceni");
                        r1["hodnota"] = Data.GetNullOrData.GetDbInt32(rdr, "hodnota");
                        r1["popis_stupne"] = Data.GetNullOrData.GetString(rdr, "popis_stupne", string.Empty, true);
                        // Ordinal 11 is b.informace in the SELECT list.
                        r1["poznamka"] = Data.GetNullOrData.GetDbBlobString(rdr, 11, true);
                        r1["priznak"] = Data.GetNullOrData.GetDbInt16(rdr, "priznak");
                        // p_order takes the priznak of whichever row for the requirement was read
                        // last, regardless of its half.
                        r1["p_order"] = Data.GetNullOrData.GetDbInt16(rdr, "priznak");
                    }
                    else
                    {
                        r1["pc_join"] = Data.GetNullOrData.GetDbInt32(rdr, "pc");
                        r1["sta_edt_join"] = irdrsosta;
                        r1["hodnoceni_join"] = Data.GetNullOrData.GetDbInt32(rdr, "hodnoceni");
                        r1["hodnota_join"] = Data.GetNullOrData.GetDbInt32(rdr, "hodnota");
                        r1["popis_stupne_join"] = Data.GetNullOrData.GetString(rdr, "popis_stupne", string.Empty, true);
                        r1["poznamka_join"] = Data.GetNullOrData.GetDbBlobString(rdr, 11, true);
                        r1["priznak_join"] = Data.GetNullOrData.GetDbInt16(rdr, "priznak");
                        r1["p_order"] = Data.GetNullOrData.GetDbInt16(rdr, "priznak");
                    }
                    r = r1;
                }
                if (r != null) t.Rows.Add(r);
            }
            finally
            {
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr.Dispose();
                }
            }
            // The sort is applied through the view, and ToTable returns a new table in that order.
            t.DefaultView.Sort = "p_order";
            return t.DefaultView.ToTable();
        }

        /// <summary>
        /// Copies the arguments unchanged into a SluzebniHodnoceni and saves it. No checks are made
        /// here.
        /// </summary>
        public static void Save_Sluzebni(int Idp, short? Hodnoceni, short? Navrh, decimal? Navrh_pripl, bool Navrh_odb, string Odb_duvod, bool Odb)
        {
            SluzebniHodnoceni sh1 = new SluzebniHodnoceni();
            sh1.idp = Idp;
            sh1.hodnoceni = Hodnoceni;
            sh1.navrh = Navrh;
            sh1.navrh_pripl = Navrh_pripl;
            sh1.navrh_odb = Navrh_odb;
            sh1.odb_duvod = Odb_duvod;
            sh1.odb = Odb;
            sh1.Save();
        }


        /// <summary>
        /// Builds the rating-scale lookup for one scale version and caches it the same way as
        /// Cisel_Cile_Krit. For example, Id 5, version 2 and user 42 give the key
        /// "cisel_celk_5_2_42".
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Cisel_Celkove(int Id, int verze_stupnu)
        {
            string cislo = "cisel_celk_" + Id.ToString() + "_" + verze_stupnu.ToString() + "_" + Globals.OsCisloAktUser.ToString();
            // pokud je tabulka již nastavena a pamatuje si to samé co se požaduje nastavit, nebudu znova načítat
            if (zalCiselCelk != null && zalCiselCelk.TableName == cislo)
            {
                return zalCiselCelk;
            }
            else
            {
                string cmdtext = "SELECT id_stupne_slo, poradi_stupne, popis_stupne FROM hz_cis_stupne_slo WHERE verze_stupnu = " + verze_stupnu.ToString() + " ORDER BY poradi_stupne";

                DataTable t1 = new DataTable(cislo);
                t1.Columns.Add("cislo", typeof(int));
                t1.Columns.Add("poradi", typeof(short));
                t1.Columns.Add("vyznam", typeof(System.String));
                System.Data.IDataReader rdr = null;
                try
                {
                    rdr = Data.SqlPrikaz.ExecuteReader(cmdtext, null);
                    while (rdr.Read())
                    {
                        DataRow r = t1.NewRow();
                        r["cislo"] = Data.GetNullOrData.GetDbInt32(rdr, "id_stupne_slo");
                        // A null order number becomes 0.
                        Int16 poradi_stupne = Data.GetNullOrData.GetInt16(rdr, "poradi_stupne", 0);
                        r["poradi"] = poradi_stupne;
                        string popis_stupne = Data.GetNullOrData.GetString(rdr, "popis_stupne", string.Empty, true);
                        // An empty description is replaced by the order number, so grade 3 with no
                        // text shows as "3".
                        if (popis_stupne == string.Empty)
                        {
                            r["vyznam"] = poradi_stupne.ToString();
                        }
                        else
                        {
                            r["vyznam"] = popis_stupne;
                        }
                        t1.Rows.Add(r);
                    }
                }
                finally
                {
                    if (rdr != null)
                    {
                        if (!rdr.IsClosed) rdr.Close();
                        rdr.Dispose();
                    }
                }

                // ToTable produces a new table carrying the source table's name, so the cached
                // copy keeps the key checked at the top of the method.
                t1.DefaultView.Sort = "poradi asc";
                t1 = t1.DefaultView.ToTable();
                zalCiselCelk = t1;
                return t1;
            }
        }
    }
}
