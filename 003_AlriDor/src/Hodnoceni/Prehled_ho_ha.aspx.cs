/*
 * Serves DataTables to ObjectDataSource controls for evaluation lists: evaluation actions,
 * evaluation sheets, and the people on the sheets of one action. Each public method builds a SQL
 * text, optionally narrowed by lock state and by today's date against the action's term window,
 * then reads it with a data reader. It keeps only rows whose person passes the rp.OsCislo rights
 * check, copying each kept row into a DataTable whose schema is declared in code. The overloads
 * all pass defaults down to the fullest signature. The sheet and employee lists end by filling
 * their stav_app columns through _addStavToTable, which reads every status in one GetStavHodnoceni
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

namespace AlriDor.Hodnoceni
{
    [Author("XY", "2010-08-24")]
    [System.ComponentModel.DataObject()]
    public partial class Hodnoceni
    {              
        /// <summary>
        /// These tables are static, so one copy exists per application domain and is shared by
        /// every request and every Hodnoceni instance.
        /// </summary>
        private static DataTable zalCile;
        private static DataTable zalCiselCile;
        private static DataTable zalCiselCelk;
        private static DataTable zalKritCile;
        private static DataTable zalKompetence;
        private static DataTable zalCiselKomp;
        private static DataTable zalSkoleni;
        private static DataTable zalVzdelavani;
        private static DataTable zalCislSko;
        private static DataTable zalCiselBuff;
        private static DataTable zalCiselTypSkol;

        /// <summary>
        /// Vrací true, pokud je zobrazování specifik-H2M apod. povoleno/aktivováno
        /// </summary>
        public static bool ZobrazujeSeH2M
        {
            // True when Zakaznik.IsCurrent matches either of two customer names; any other
            // customer gets false.
            get 
            {
                return Zakaznik.IsCurrent("PHOENIX GROUP") || Zakaznik.IsCurrent("QUAVEZA");
            }
        }

        /// <summary>
        /// Metoda DataObject pro ObjectDataSource.Select()
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable HodnoticiAkce()
        {
            // Null zamceno means no lock or date filter; each overload fills the next missing
            // argument with null until the four-argument form runs.
            return HodnoticiAkce(null);
        }

        /// <summary>
        /// Metoda DataObject pro ObjectDataSource.Select()
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable HodnoticiAkce(Int16? zamceno)
        {
            // A null jen_primi is resolved from the ParamsH setting once rows are read, not here.
            return HodnoticiAkce(zamceno, null);
        }
        /// <summary>
        /// Metoda DataObject pro ObjectDataSource.Select()
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable HodnoticiAkce(Int16? zamceno, bool? jen_primi)
        {
            // A null or empty existujeOdkazDo adds no extra join to the query.
            return HodnoticiAkce(zamceno, jen_primi, null);
        }

        /// <summary>
        /// Metoda DataObject pro ObjectDataSource.Select()
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable HodnoticiAkce(Int16? zamceno, bool? jen_primi, string existujeOdkazDo)
        {
            // existujeOdkazDo has the form "table.field;condition" and must contain a ';' when
            // non-empty, otherwise indexing the Split result throws IndexOutOfRangeException.
            string tableNameOdkaz = string.IsNullOrEmpty(existujeOdkazDo) ? "" : existujeOdkazDo.Split(';')[0];
            string tableWhereOdkaz = string.IsNullOrEmpty(existujeOdkazDo) ? "" : existujeOdkazDo.Split(';')[1];

            // For "tab.fld;x = 1" this gives tabName "tab" and fieldName "fld", which become "
            // INNER JOIN tab tx ON h.id = tx.fld AND tx.x = 1", so only actions with a sheet
            // linked from that table remain.
            string tabName = string.IsNullOrEmpty(tableNameOdkaz) ? "" : tableNameOdkaz.Split('.')[0];
            string fieldName = string.IsNullOrEmpty(tableNameOdkaz) ? "" : tableNameOdkaz.Split('.')[1];

            // The join to hz_hod_hla yields one row per sheet, so an action repeats once per
            // evaluated person. Both a.nazev and c.nazev come back as "nazev", which is why they
            // are later read by ordinal 2 and 3.
            string d_prikaz = "SELECT a.id, a.cislo, a.nazev, c.nazev,"
                + " a.obdobi_od, a.obdobi_do, a.zv_kom, a.zv_cil,"
                + " a.zv_ncil, a.zv_slo, a.zv_mot, a.zv_sko, a.zv_roz, c.bcolor, "
                + " h.os_cislo, h.cislo_pom, a.termin_do, a.zamknuto"
                + " FROM hz_akce_plan a"
                + " INNER JOIN hz_cis_akce c ON c.id = a.id_typ_akce"
                + " INNER JOIN hz_hod_hla h ON h.id_ha = a.id"
                // TX-35
                + (string.IsNullOrEmpty(tableNameOdkaz) ? "" : " INNER JOIN " + tabName + " tx ON h.id = tx." + fieldName)
                + (string.IsNullOrEmpty(tableWhereOdkaz) ? "" : " AND tx." + tableWhereOdkaz)
                + " WHERE c.portal = 1 AND ( a.portal <> 1 OR a.portal IS NULL )";

            // Zero selects open actions; any other value selects closed ones, the exact complement
            // of the zero case.
            if (zamceno != null)
            {
                // Open means the sheet lock is 0 or null and today lies inside
                // termin_od..termin_do, with a null bound counting as unbounded.
                if (zamceno == 0)
                {
                    d_prikaz += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )"
                        + " AND ( a.termin_od <= " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR a.termin_od IS NULL )"
                        + " AND ( a.termin_do >= " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR a.termin_do IS NULL )";
                }
                else
                {
                    // Closed means locked, or today is outside the window: with today the 10th and
                    // termin_do the 5th, an unlocked sheet still lands here.
                    d_prikaz += " AND ( h.zamknuto = 1 OR ( a.termin_od > " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " AND a.termin_od IS NOT NULL ) OR ( a.termin_do < " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " AND a.termin_do IS NOT NULL ) )";
                }
            }

            // Newest actions come first.
            d_prikaz += " ORDER BY a.id DESC";
            // The schema has no person column, so after filtering, the rows of one action are
            // identical. For example, action 7 with three permitted sheets gives three equal rows,
            // which the distinct step at the end merges into one.
            DataTable tableHa = new DataTable("hz_akce_plan");
            tableHa.Columns.Add("id", typeof(int));
            tableHa.Columns.Add("cislo", typeof(string));
            tableHa.Columns.Add("nazev", typeof(string));
            tableHa.Columns.Add("typ", typeof(string));
            tableHa.Columns.Add("obdobi_od", typeof(DateTime));
            tableHa.Columns.Add("obdobi_do", typeof(DateTime));
            tableHa.Columns.Add("zv_kom", typeof(Int16));
            tableHa.Columns.Add("zv_cil", typeof(Int16));
            tableHa.Columns.Add("zv_ncil", typeof(Int16));
            tableHa.Columns.Add("zv_slo", typeof(Int16));
            tableHa.Columns.Add("zv_mot", typeof(Int16));
            tableHa.Columns.Add("zv_sko", typeof(Int16));
            tableHa.Columns.Add("zv_roz", typeof(Int16));
            tableHa.Columns.Add("bcolor", typeof(System.Drawing.Color));
            tableHa.Columns.Add("termin_do", typeof(DateTime));
            tableHa.Columns.Add("zamknuto_dpvzd", typeof(bool));
            // rozhraci supplies the default for jen_primi when the caller passes none.
            Prava.RadkovePrava rp = Globals.RadkovePrava;
            ParamsH rozhraci = new ParamsH();
            System.Data.IDataReader reader = null;
            try
            {
                // The reader is released in the finally block even if reading throws.
                reader = Data.SqlPrikaz.ExecuteReader(d_prikaz);
                while (reader.Read())
                {
                    // A missing os_cislo reads as 0, and such rows are dropped by the check below.
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    Int16? cislo_pom = Data.GetNullOrData.GetInt16(reader, "cislo_pom", 0);
                    // The ?? operator sets jen_primi only on the first row; every later row reuses
                    // that value.
                    jen_primi = jen_primi ?? (rozhraci["syst_sezn_pod_v", null] == "1");
                    // A row is kept only if it has a person, rp.OsCislo allows that person, and
                    // the person is not the current user. The current user's own sheets therefore
                    // never make an action appear.
                    if (os_cislo != 0 && rp.OsCislo(os_cislo, cislo_pom, jen_primi.Value) && Globals.OsCisloAktUser != os_cislo)
                    {
                        DataRow row = tableHa.NewRow();
                        row["id"] = Data.GetNullOrData.GetDbInt32(reader, "id");
                        row["cislo"] = Data.GetNullOrData.GetString(reader, "cislo", string.Empty, true);
                        // Read by ordinal because two result columns share the name "nazev";
                        // ordinal 3 is the action type name.
                        row["nazev"] = Data.GetNullOrData.GetStringPreklad(reader, 2, string.Empty, true);
                        row["typ"] = Data.GetNullOrData.GetStringPreklad(reader, 3, string.Empty, true);
                        row["obdobi_od"] = Data.GetNullOrData.GetDbTDate(reader, "obdobi_od");
                        row["obdobi_do"] = Data.GetNullOrData.GetDbTDate(reader, "obdobi_do");
                        row["zv_kom"] = Data.GetNullOrData.GetInt16(reader, "zv_kom", 0);
                        row["zv_cil"] = Data.GetNullOrData.GetInt16(reader, "zv_cil", 0);
                        row["zv_ncil"] = Data.GetNullOrData.GetInt16(reader, "zv_ncil", 0);
                        row["zv_slo"] = Data.GetNullOrData.GetInt16(reader, "zv_slo", 0);
                        row["zv_mot"] = Data.GetNullOrData.GetInt16(reader, "zv_mot", 0);
                        row["zv_sko"] = Data.GetNullOrData.GetInt16(reader, "zv_sko", 0);
                        row["zv_roz"] = Data.GetNullOrData.GetInt16(reader, "zv_roz", 0);
                        // bcolor is the action type's colour, stored as System.Drawing.Color.
                        row["bcolor"] = Data.GetNullOrData.GetDbColor(reader, "bcolor");
                        row["termin_do"] = Data.GetNullOrData.GetDbDateTime(reader, "termin_do");
                        // zamknuto here is the action's own flag (a.zamknuto), not the sheet's, so
                        // it is the same for every row of one action and does not prevent merging.
                        Int16 zamknutoDpvzd = Data.GetNullOrData.GetInt16(reader, "zamknuto", 0);
                        row["zamknuto_dpvzd"] = zamknutoDpvzd == 1;

                        tableHa.Rows.Add(row);
                    }
                }

            }
            finally
            {
                // The reader is closed only if it is still open, then always disposed.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }

            // sloučení řádků (aby byla unikátní pouze akce) - spojuje hodnocení, kdy hodnotitel je jeden a vícekrát je hodnocený (podle pozice)
            tableHa = tableHa.DefaultView.ToTable(true);
            return tableHa;
        }

        /// <summary>
        /// Tabulka hodnoticích listů pro dané omezení
        /// </summary>
        /// <param name="zamceno">0 - nezamčené</param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Prehled_hla(Int16 zamceno)
        {
            // Defaults: no acknowledgement filter and sta_edt 1, which limits the list to the
            // signed-in person's own sheets.
            return Prehled_hla(zamceno, null);
        }

        /// <summary>
        /// Tabulka hodnoticích listů pro dané omezení
        /// </summary>
        /// <param name="zamceno">0 - nezamčené</param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable Prehled_hla(Int16 zamceno, Int16? obeznamen)
        {
            // The Int16 zamceno converts implicitly to Int16? for the static overload.
            return Prehled_hla(zamceno, obeznamen, 1);
        }

        /// <summary>
        /// Tabulka hodnoticích listů pro dané omezení
        /// </summary>
        /// <param name="zamceno">0 - nezamčené</param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public static DataTable Prehled_hla(Int16? zamceno, Int16? obeznamen, Int16? sta_edt)
        {
            // Outer joins keep a sheet even when its workplace, evaluated person, evaluator or
            // approver has no matching row; names then come back null. "WHERE 1=1" lets every
            // optional filter start with AND.
            string d_prikaz = "SELECT h.id, h.id_ha, "
                + "h.id_pracmista, "
                + "h.hodnotil, "
                + "h.schvalil, "
                + "h.datum, "
                + "h.datum_hodnoceni, h.zamknuto, "
                + "h.obdobi_od, h.obdobi_do, "
                + "h.stredisko, h.prac_str, "
                + "p.id AS id_akce, p.cislo, "
                + "p.nazev, c.nazev AS nazev_typu, "
                + "p.zv_kom, p.zv_cil, p.zv_ncil, p.zv_slo, p.zv_mot, p.zv_sko, p.zv_roz, "
                + "c.bcolor, "
                + "p.termin_od, p.termin_do,"
                + " p.obdobi_od AS a_obdobi_od, p.obdobi_do AS a_obdobi_do,"
                + " m.cis_pracmist, m.naz_pracmist, "    // TX-91
                + "h.os_cislo, h.cislo_pom, "
                + "z.jmeno, z.prijmeni, z.titul, z.titul_za, "
                + "zho.jmeno AS ho_jmeno, zho.prijmeni AS ho_prijmeni, zho.titul AS ho_titul, zho.titul_za AS ho_titul_za, "
                + "zsch.jmeno AS sch_jmeno, zsch.prijmeni AS sch_prijmeni, zsch.titul AS sch_titul, zsch.titul_za AS sch_titul_za "
                + "FROM hz_akce_plan p "
                + "INNER JOIN hz_cis_akce c ON c.id = p.id_typ_akce "
                + "INNER JOIN hz_hod_hla h ON h.id_ha = p.id "  // TX-91
                + "LEFT OUTER JOIN prac_mist m ON m.id_pracmist = h.id_pracmista "  // TX-91
                + "LEFT OUTER JOIN pracovnici z ON z.os_cislo = h.os_cislo "            // Hodnocený
                + "LEFT OUTER JOIN pracovnici zho ON zho.os_cislo =  h.hodnotil "        // Hodnotitel
                + "LEFT OUTER JOIN pracovnici zsch ON zsch.os_cislo = h.schvalil "      // v podstatě schvalovatel, náš aktuální přihlášený žadatel. 
                + "WHERE 1=1 ";

            // Unlike the other methods, this query takes today's date and the person number as
            // parameters rather than inlined text.
            AlriDor.Data.ParametryPrikazu p = new AlriDor.Data.ParametryPrikazu();
            if (zamceno != null)
            {
                // Same open/closed split as in HodnoticiAkce, with the date bound to @now; a null
                // zamceno adds no lock or date condition.
                if (zamceno == 0)
                    d_prikaz += "AND ( h.zamknuto = 0 OR h.zamknuto IS NULL ) "
                        + "AND ( p.termin_od <= @now OR p.termin_od IS NULL ) "
                        + "AND ( p.termin_do >= @now OR p.termin_do IS NULL ) ";
                else
                    d_prikaz += "AND ( h.zamknuto = 1 OR ( p.termin_od > @now AND p.termin_od IS NOT NULL ) OR ( p.termin_do < @now AND p.termin_do IS NOT NULL ) ) ";
            }

            // Zero selects sheets not yet acknowledged (0 or null); any other value requires
            // h.obeznamen = 1.
            if (obeznamen != null)
                d_prikaz += (obeznamen == 0 ?
                             "AND ( h.obeznamen = 0 OR h.obeznamen IS NULL )" : " AND h.obeznamen = 1 ");

            // sta_edt 1 restricts rows to sheets where Globals.OsCislo is the evaluated person.
            if (sta_edt == (short)1)
            {
                d_prikaz += "AND h.os_cislo = @os_cislo ";             // přijímám hodnocení 
            }

            // The portal conditions and ordering by sheet date, then id, always close the query.
            d_prikaz += "AND c.portal = 1 AND ( p.portal <> 1 OR p.portal IS NULL ) ORDER BY h.datum, h.id";

            // Both parameters are always added, even when the text does not use @os_cislo.
            p.Add(new AlriDor.Data.VelmeZo("now", DateTime.Now.Date));
            p.Add(new AlriDor.Data.VelmeZo("os_cislo", Globals.OsCislo));

            // Besides the sheet columns, the table carries derived columns: stav and zamknuto are
            // computed per row, and stav_app and stav_app_text are filled only after the read
            // loop.
            DataTable table = new DataTable("hz_hod_hla");
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("prac_misto", typeof(string));
            table.Columns.Add("os_hodnotil", typeof(decimal));
            table.Columns.Add("hodnotil", typeof(string));
            table.Columns.Add("os_schvalil", typeof(decimal));
            table.Columns.Add("schvalil", typeof(string));
            table.Columns.Add("datum", typeof(DateTime));
            table.Columns.Add("obdobi_od", typeof(DateTime));
            table.Columns.Add("obdobi_do", typeof(DateTime));
            table.Columns.Add("a_obdobi_od", typeof(DateTime));
            table.Columns.Add("a_obdobi_do", typeof(DateTime));
            table.Columns.Add("zamknuto", typeof(Int16));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("stav_app", typeof(int));
            table.Columns.Add("stav_app_text", typeof(string));
            table.Columns.Add("zv_kom", typeof(Int16));
            table.Columns.Add("zv_cil", typeof(Int16));
            table.Columns.Add("zv_ncil", typeof(Int16));
            table.Columns.Add("zv_slo", typeof(Int16));
            table.Columns.Add("zv_mot", typeof(Int16));
            table.Columns.Add("zv_sko", typeof(Int16));
            table.Columns.Add("zv_roz", typeof(Int16));
            table.Columns.Add("bcolor", typeof(System.Drawing.Color));
            table.Columns.Add("nazev_akce", typeof(string));
            table.Columns.Add("nazev_typu", typeof(string));
            table.Columns.Add("id_akce", typeof(int));
            table.Columns.Add("cislo", typeof(string));
            table.Columns.Add("termin_do", typeof(DateTime));
            table.Columns.Add("zamknuto_dpvzd", typeof(bool));
            
            table.Columns.Add("os_cislo", typeof(decimal));     // TX-78
            table.Columns.Add("cislo_pom", typeof(Int16));      // TX-78
            table.Columns.Add("jmeno", typeof(string));         // TX-78
            table.Columns.Add("prac_str", typeof(string));      // TX-78
            table.Columns.Add("id_pracmista", typeof(int));     // TX-91
            table.Columns.Add("cis_pracmista", typeof(string)); // TX-91

            // rozhraci is consulted only in the sta_edt 2 branch.
            Prava.RadkovePrava rp = Globals.RadkovePrava;
            ParamsH rozhraci = new ParamsH();
            System.Data.IDataReader reader = null;
            try
            {
                reader = Data.SqlPrikaz.ExecuteReader(d_prikaz, ref p);
                while (reader.Read())
                {
                    // cislo_pom has no default, so it stays null when the column is null.
                    decimal OsCislo = Data.GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    Int16? cislo_pom = Data.GetNullOrData.GetInt16(reader, "cislo_pom");
                    // With sta_edt 2, direct-subordinates mode applies if either the ParamsH
                    // setting is "1" or Globals.JenPrimiPodrizeni is set, and the current user's
                    // own sheets are excluded. Any other sta_edt, including 1 and null, uses only
                    // Globals.JenPrimiPodrizeni and keeps the current user.
                    bool testSubOrdinated = sta_edt == 2
                        ? rp.OsCislo(OsCislo, cislo_pom,
                                    rozhraci["syst_sezn_pod_v", null] == "1" || Globals.JenPrimiPodrizeni) && Globals.OsCisloAktUser != OsCislo  // TX-78
                        : rp.OsCislo(OsCislo, cislo_pom, Globals.JenPrimiPodrizeni);
                    if (testSubOrdinated)
                    {
                        DataRow row = table.NewRow();
                        row["id"] = Data.GetNullOrData.GetDbInt32(reader, "id");
                        row["os_cislo"] = OsCislo;
                        // A null cislo_pom leaves the cell DBNull instead of storing a null
                        // Int16?.
                        if (cislo_pom != null) row["cislo_pom"] = cislo_pom;    // TX-78
                        // Names are built from the template "{titul} {jmeno}
                        // {prijmeni}{titul_za}". The evaluator and approver below use the same
                        // template with their aliased columns.
                        row["jmeno"] = AlriDor.Funkce.Pracovnik.FormatJmeno(reader, "jmeno", "prijmeni", "titul", "titul_za", "", "{titul} {jmeno} {prijmeni}{titul_za}");    // TX-78
                        row["prac_str"] = Data.GetNullOrData.GetDbString(reader, "prac_str", true);     // TX-78
                        row["id_pracmista"] = Data.GetNullOrData.GetDbInt32(reader, "id_pracmista");    // TX-91
                        row["cis_pracmista"] = Data.GetNullOrData.GetDbString(reader, "cis_pracmist", true);    // TX-91
                        row["prac_misto"] = Data.GetNullOrData.GetDbString(reader, "naz_pracmist", true);    // TX-91

                        row["id_akce"] = Data.GetNullOrData.GetDbInt32(reader, "id_akce");
                        row["nazev_akce"] = Data.GetNullOrData.GetDbString(reader, "nazev", true);
                        row["nazev_typu"] = Data.GetNullOrData.GetDbString(reader, "nazev_typu", true);
                        // cislo is read as plain text, without the extra flag the name columns
                        // pass.
                        row["cislo"] = Data.GetNullOrData.GetDbString(reader, "cislo");
                        // os_hodnotil and os_schvalil hold the raw person numbers, while hodnotil
                        // and schvalil hold the formatted names.
                        row["os_hodnotil"] = Data.GetNullOrData.GetDbDecimal(reader, "hodnotil");
                        row["hodnotil"] = AlriDor.Funkce.Pracovnik.FormatJmeno(reader, "ho_jmeno", "ho_prijmeni", "ho_titul", "ho_titul_za", "", "{titul} {jmeno} {prijmeni}{titul_za}");
                        row["os_schvalil"] = Data.GetNullOrData.GetDbDecimal(reader, "schvalil");
                        row["schvalil"] = AlriDor.Funkce.Pracovnik.FormatJmeno(reader, "sch_jmeno", "sch_prijmeni", "sch_titul", "sch_titul_za", "", "{titul} {jmeno} {prijmeni}{titul_za}");
                        // The datum column shows the evaluation date (datum_hodnoceni), not
                        // h.datum, which is only used for ordering.
                        DateTime? datumHodnoc = Data.GetNullOrData.GetDateTime(reader, "datum_hodnoceni");
                        if (datumHodnoc == null)
                            row["datum"] = System.DBNull.Value;
                        else
                            row["datum"] = datumHodnoc;
                        row["obdobi_od"] = Data.GetNullOrData.GetDbDateTime(reader, "obdobi_od");
                        row["obdobi_do"] = Data.GetNullOrData.GetDbDateTime(reader, "obdobi_do");
                        row["termin_do"] = Data.GetNullOrData.GetDbDateTime(reader, "termin_do");
                        row["a_obdobi_od"] = Data.GetNullOrData.GetDbDateTime(reader, "a_obdobi_od");
                        row["a_obdobi_do"] = Data.GetNullOrData.GetDbDateTime(reader, "a_obdobi_do");
                        // zamknutoDpvzd is the sheet's stored lock flag, defaulting to 0 when
                        // null.
                        Int16 zamknutoDpvzd = Data.GetNullOrData.GetInt16(reader, "zamknuto", 0);
                        DateTime? terminStart = Data.GetNullOrData.GetDateTime(reader, "termin_od");
                        DateTime? terminEnd = Data.GetNullOrData.GetDateTime(reader, "termin_do");
                        // The displayed lock is 1 if the sheet is locked or today falls outside
                        // the action's term window; otherwise the stored value is kept.
                        // Comparisons with a null date are false, so an open bound never locks.
                        row["zamknuto"] = zamknutoDpvzd == 1 ? 1 : (terminStart > DateTime.Now.Date || terminEnd < DateTime.Now.Date ? 1 : zamknutoDpvzd);
                        // zamknuto_dpvzd keeps only the stored flag, separate from the
                        // date-derived zamknuto.
                        row["zamknuto_dpvzd"] = zamknutoDpvzd == 1;
                        // stav is "1" only when both an evaluation date and an evaluator exist;
                        // either one missing leaves it "0".
                        decimal osCisloHodno = Data.GetNullOrData.GetDecimal(reader, "hodnotil", 0);
                        if (datumHodnoc != null && osCisloHodno != 0)
                            row["stav"] = "1";                 // Hodnoteno
                        else
                            row["stav"] = "0";                 // novy
                        row["zv_kom"] = Data.GetNullOrData.GetInt16(reader, "zv_kom", 0);
                        row["zv_cil"] = Data.GetNullOrData.GetInt16(reader, "zv_cil", 0);
                        row["zv_ncil"] = Data.GetNullOrData.GetInt16(reader, "zv_ncil", 0);
                        row["zv_slo"] = Data.GetNullOrData.GetInt16(reader, "zv_slo", 0);
                        row["zv_mot"] = Data.GetNullOrData.GetInt16(reader, "zv_mot", 0);
                        row["zv_sko"] = Data.GetNullOrData.GetInt16(reader, "zv_sko", 0);
                        row["zv_roz"] = Data.GetNullOrData.GetInt16(reader, "zv_roz", 0);
                        row["bcolor"] = Data.GetNullOrData.GetDbColor(reader, "bcolor");

                        table.Rows.Add(row);
                    }
                }

            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }
            // Status columns are filled in one batch after all rows exist, using the sheet ids.
            _addStavToTable("id", "stav_app", "stav_app_text", ref table);
            return table;
        }

        /// <summary>
        /// Tabulka hodnoticích listů pro dané omezení
        /// </summary>
        /// <param name="zamceno">0 - nezamčené</param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public DataTable AkceZamestnanci(int id_ha, Int16 zamceno)
        {
            // The two subqueries count, per sheet, the hz_hod_slo rows matching druh 2, priznak 2
            // and sta_edt 1 that have a rating; they feed stav values 2 and 3 below.
            string d_prikaz = "SELECT h.id, h.os_cislo, h.prac_str, h.cislo_pom, h.id_pracmista, h.zamknuto,"
                + " h.datum_hodnoceni, h.hodnotil,"
                + " (SELECT COUNT(*) FROM hz_hod_slo s WHERE h.id = s.idp AND s.druh = 2 AND s.priznak = 2 AND s.sta_edt = 1 AND s.hodnoceni IS NOT NULL ) AS hodnoceni,"
                + " (SELECT COUNT(*) FROM hz_hod_slo ss WHERE h.id = ss.idp AND ss.druh = 2 AND ss.priznak = 2 AND ss.sta_edt = 1 AND ss.hodnoceni IS NOT NULL ) AS hodnoceni2,"
                + " a.termin_od, a.termin_do"
                + " FROM hz_hod_hla h"
                + " INNER JOIN hz_akce_plan a ON a.id = h.id_ha";

            // Same open/closed split as the other lists, but with dates inlined and zamceno
            // non-nullable, so a filter is always applied.
            if (zamceno == 0)
            {
                d_prikaz += " WHERE ( h.zamknuto = 0 OR h.zamknuto IS NULL )"
                    + " AND ( a.termin_od <= " + Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR a.termin_od IS NULL )"
                    + " AND ( a.termin_do >= " + Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR a.termin_do IS NULL )";
            }
            else
            {
                d_prikaz += " WHERE ( h.zamknuto = 1"
                    + " OR ( a.termin_od > " + Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " AND a.termin_od IS NOT NULL )"
                    + " OR ( a.termin_do < " + Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " AND a.termin_do IS NOT NULL ) )";
            }

            // id_ha is an int, so its text form is plain digits; results are grouped by person and
            // then employment number.
            d_prikaz += " AND h.id_ha = " + id_ha.ToString()
            + "  ORDER BY h.os_cislo, h.cislo_pom";

            // id_pracmista is a string column here because it holds the workplace number from
            // PracMisto.CisloPM, not the id, and cislo_pom is typed int here rather than Int16.
            DataTable table = new DataTable("hz_hod_hla");
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("jmeno", typeof(string));
            table.Columns.Add("prac_str", typeof(string));
            table.Columns.Add("cislo_pom", typeof(int));
            table.Columns.Add("id_pracmista", typeof(string));
            table.Columns.Add("zamknuto", typeof(Int16));
            table.Columns.Add("stav", typeof(string));
            table.Columns.Add("stav_app", typeof(int));
            table.Columns.Add("stav_app_text", typeof(string));

            // An id_ha of 0 returns the empty schema without querying, so a grid with no selected
            // action binds to no rows.
            if (id_ha == 0)
            {
                return table;
            }

            ParamsH rozhraci = new ParamsH();
            Prava.RadkovePrava rp = Globals.RadkovePrava;
            System.Data.IDataReader reader = null;
            try
            {
                reader = Data.SqlPrikaz.ExecuteReader(d_prikaz);
                while (reader.Read())
                {
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    Int16? cislo_pom = Data.GetNullOrData.GetInt16(reader, "cislo_pom");

                    // Direct-subordinates mode comes only from the ParamsH setting here, and the
                    // current user's own sheet is always excluded.
                    if (rp.OsCislo(os_cislo, cislo_pom, rozhraci["syst_sezn_pod_v", null] == "1") && Globals.OsCisloAktUser != os_cislo)
                    {
                        DataRow row = table.NewRow();
                        row["id"] = Data.GetNullOrData.GetDbInt32(reader, "id");
                        row["os_cislo"] = os_cislo;
                        // The name comes from a separate Pracovnik.CeleJmeno call per row, since
                        // the query selects no name columns.
                        row["jmeno"] = AlriDor.Funkce.Pracovnik.CeleJmeno(os_cislo);
                        row["prac_str"] = Data.GetNullOrData.GetString(reader, reader.GetOrdinal("prac_str"), string.Empty, true);
                        if (cislo_pom != null) row["cislo_pom"] = cislo_pom;
                        // A null workplace id is passed as 0.
                        row["id_pracmista"] = AlriDor.PracovniMista.PracMisto.CisloPM(
                            AlriDor.Data.GetNullOrData.GetInt32(reader, "id_pracmista", 0));

                        Int16 zamknutoDpvzd = Data.GetNullOrData.GetInt16(reader, reader.GetOrdinal("zamknuto"), 0);
                        DateTime? terminStart = Data.GetNullOrData.GetDateTime(reader, "termin_od");
                        DateTime? terminEnd = Data.GetNullOrData.GetDateTime(reader, "termin_do");
                        // Same lock derivation as in Prehled_hla: stored lock, or today outside
                        // termin_od..termin_do.
                        row["zamknuto"] = zamknutoDpvzd == 1 ? 1 : (terminStart > DateTime.Now.Date || terminEnd < DateTime.Now.Date ? 1 : zamknutoDpvzd);

                        decimal osCisloHodno = Data.GetNullOrData.GetDecimal(reader, "hodnotil", 0);
                        DateTime? datumHodnoc = Data.GetNullOrData.GetDateTime(reader, "datum_hodnoceni");
                        // Base status: "1" when evaluated, with both date and evaluator present,
                        // otherwise "0".
                        if (datumHodnoc != null && osCisloHodno != 0)
                            row["stav"] = "1";                  // Hodnoceno
                        else
                            row["stav"] = "0";                  // novy                        

                        // Later checks override earlier ones, so a non-zero hodnoceni2 count gives
                        // "3" regardless of the earlier values, and "2" replaces "0" or "1".
                        if (AlriDor.Data.GetNullOrData.GetInt32(reader, "hodnoceni", 0) != 0)
                            row["stav"] = "2";                   // rozesláno poprvé (minimálně 1 požadavek je rozesláno)
                        if (AlriDor.Data.GetNullOrData.GetInt32(reader, "hodnoceni2", 0) != 0)
                            row["stav"] = "3";                   // rozesláno podruhé (minimálně 1 požadavek je potvrzeno)
                        table.Rows.Add(row);
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }
            // Done after the reader is released, so the status lookup does not run while the
            // reader is open.
            _addStavToTable("id", "stav_app", "stav_app_text", ref table);
            return table;
        }

        /// <summary>
        /// Fills the status column stavRow and its text column stavRowText for every row, keyed by
        /// the id in column idRow. Either column name may be empty to skip it.
        /// </summary>
        private static void _addStavToTable(string idRow, string stavRow, string stavRowText, ref DataTable table)
        {
            List<int> ids = new List<int>();
            foreach (DataRow row in table.Rows)
            {
                // A null id is collected as 0.
                ids.Add(Data.GetNullOrData.GetInt32(row[idRow], 0));
            }
            // An empty table skips the status lookup entirely.
            if (ids.Count > 0)
            {
                // One GetStavHodnoceni call covers all ids, instead of one lookup per row.
                var dict = GetStavHodnoceni(ids);
                foreach (DataRow row in table.Rows)
                {
                    // Each row reads its id again to index the returned dictionary, and the text
                    // form is produced from the same status value by StavHodnoceniToString.
                    if (!string.IsNullOrEmpty(stavRow))
                        row[stavRow] = dict[Data.GetNullOrData.GetInt32(row[idRow], 0)];
                    if (!string.IsNullOrEmpty(stavRowText))
                        row[stavRowText] = StavHodnoceniToString(dict[Data.GetNullOrData.GetInt32(row[idRow], 0)]);
                }
            }
        }
    }
}
