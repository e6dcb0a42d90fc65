/*
 * Static data-object methods for tasks that carry rewards: a catalogue of tasks
 * (ku_ukoly_ciselnik) funded from allocation blocks (ku_ukoly_prostr), per-employee assignments to
 * a task (odmeny_ku_ukoly), and the payouts made from them (odmeny and ku_odmeny_vypl). Select
 * methods build SQL text from the current period Globals.AktObdobi and the caller's role from
 * UkolyOdmeny2.GetOsobaInfo, read it through an IDataReader into a hand-built DataTable, and skip
 * rows that Globals.RadkovePrava.OsCislo rejects. Balances come from Zustatek and ZustatekNaUkolu,
 * which run DataTable.Compute over tables loaded once by the private prostredky, ukoly and odmeny
 * readers, so one load serves many rows. Payout uses PrihlasitKUkolu to create an assignment,
 * UpdateOdmeny to set a proposal and clear approval, SchvaleniOdmeny to approve it,
 * LzeVyplatitOdmeny to report unapproved proposals, and VyplatitOdmeny to run VyplaceniOdmeny for
 * each proposal of a period.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Web.Script.Serialization;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.ZakSpec
{
    /// <summary>
    /// Every member is static and the class has no fields, so each call builds its own SQL, opens
    /// its own reader and returns a new table or a row count. The attribute lets data-source
    /// designers list the Select and Delete methods below.
    /// </summary>
    [DataObject]
    public class UkolyOdmeny
    {
        /// <summary>
        /// Parameterless overload for binding: every task visible to the caller, with department
        /// balances computed and per-task balances left empty.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable CiselnikUkolu() { return CiselnikUkolu(null, true, false); }
        
        /// <summary>
        /// Returns the visible tasks of the current year's allocation blocks, newest id first,
        /// optionally narrowed to one task. zustatky_na_odbor fills zustatek, prideleno and
        /// vyplaceno through Zustatek; zustatky_na_ukol fills k_rozdeleni and k_vyplaceni through
        /// ZustatekNaUkolu. Either flag may be off, and the matching columns then stay DBNull.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable CiselnikUkolu(Int32? id_ukolu, Boolean zustatky_na_odbor, Boolean zustatky_na_ukol)
        {
            // Early returns below hand back this table before any column is added, so callers get
            // a table with no columns, not just no rows.
            DataTable data = new DataTable("cisel_ukol");

            // zadáme -1 pokud chceme zadat prázdný DataTable
            if (id_ukolu == -1)
                return data;
            
            IDataReader reader = null;

            // Empty placeholders; they are replaced by preloaded tables only when the matching
            // flag is set, so Zustatek and ZustatekNaUkolu read from memory for every row instead
            // of querying per row.
            DataTable prostr = new DataTable();
            DataTable uk = new DataTable();
            DataTable odm = new DataTable();
            if (zustatky_na_odbor)
            {
                prostr = UkolyOdmeny.prostredky();
                uk = UkolyOdmeny.ukoly();
            }
            if (zustatky_na_ukol)
            {
                odm = UkolyOdmeny.odmeny();
            }
            // Caches keyed by allocation block, department and section, so tasks sharing that
            // triple call Zustatek once. zaplacene doubles as the "already computed" marker
            // because it always receives a boxed Decimal, never null.
            Hashtable zaplacene = new Hashtable();
            Hashtable prideleno = new Hashtable();
            Hashtable zustatky = new Hashtable();

            UkolyOdmeny2 t_ukol_odmena = new UkolyOdmeny2();
            // The comma-joined string built from por_prostredky is used only to test whether
            // SelectProstredkyPrideleni returned any row; with none, os_cisla stays null and the
            // method returns the column-less table.
            DataTable data_osoby = t_ukol_odmena.SelectProstredkyPrideleni();
            String os_cisla = null;
            foreach (DataRow zaznam in data_osoby.Rows)
            {
                os_cisla += zaznam["por_prostredky"].ToString() + ",";
            }
            if (data_osoby.Rows.Count > 0)
            {
                // Drops the trailing comma, e.g. "11,12," becomes "11,12"; reached only when at
                // least one row was appended.
                os_cisla = os_cisla.Substring(0, os_cisla.Length - 1); // Odebereme koncovou carku
            }

            if (os_cisla == null)
            {
                return data;
            }

            UkolyOdmeny2.OsobaInfo osobaInfo = t_ukol_odmena.GetOsobaInfo();
            // Lower bound on por_prostredky: the year of AktObdobi times 1000, so a year Y admits
            // only block numbers from Y000 upward. CiselnikRoku and SestPrehledPoLidech read the
            // first four digits of por_prostredky, which fits this numbering.
            Int32 kviry = Globals.AktObdobi.Year * 1000;
            // DISTINCT joins each task to its allocation block rows that are valid at AktObdobi
            // (open ends allowed through IS NULL); a task whose block has several valid rows would
            // otherwise appear more than once.
            String sql = "SELECT DISTINCT c.id, c.por_prostredky, c.popis, c.cil_1, c.cil_2, " +
                "c.zadal, c.dat_zad, c.dat_term, c.kc_odm, c.ind_castec, " +
                "c.ind_neschv, c.ind_cilodm, c.skup_str, c.kmen_str, c.prac_str, " +
                "u.zdroj " +
                "FROM ku_ukoly_ciselnik c, ku_ukoly_prostr u " +
                "WHERE c.por_prostredky = u.por_prostredky AND " +
                "( u.plati_od <= " + SqlPrikaz.ValueToString(Globals.AktObdobi) + " OR u.plati_od IS NULL ) AND " +
                "( u.plati_do >= " + SqlPrikaz.ValueToString(Globals.AktObdobi) + " OR u.plati_do IS NULL ) " +
                "AND c.por_prostredky >= " + kviry.ToString();

            // Role narrows the query: Zamestnanec sees its own skup_str, VedouciOddeleni its
            // skup_str and kmen_str, Uzivatel gets the column-less table, and any other role gets
            // no extra condition.
            switch (osobaInfo.TypOsoby)
            {
                case(UkolyOdmeny2.TypyOsob.Uzivatel):
                    // Uzivatele nemaji pravo zobrazit pozadovany prehled
                    return data;
                case(UkolyOdmeny2.TypyOsob.Zamestnanec):
                    sql += " AND c.skup_str = " + SqlPrikaz.ValueToString(osobaInfo.SkupStr);
                    break;
                case(UkolyOdmeny2.TypyOsob.VedouciOddeleni):
                    sql += " AND c.skup_str = " + SqlPrikaz.ValueToString(osobaInfo.SkupStr) + " AND c.kmen_str = " + SqlPrikaz.ValueToString(osobaInfo.KmenStr);
                    break;
            }
            // Spravce a Reditel vidi vse bez omezeni
            if (id_ukolu != null)
                sql += " AND c.id = " + SqlPrikaz.ValueToString(id_ukolu);
            sql += " ORDER BY c.id DESC";

            #region vložení sloupců
            data.Columns.Add("id", typeof(Int32));
            data.Columns.Add("por_prostredky", typeof(Int32));
            data.Columns.Add("zadal", typeof(String));
            data.Columns.Add("nazev", typeof(String));
            data.Columns.Add("nazev_rcb", typeof(String));
            data.Columns.Add("ukazatel", typeof(String));
            data.Columns.Add("meritko", typeof(String));
            data.Columns.Add("dat_zad", typeof(DateTime));
            data.Columns.Add("dat_term", typeof(DateTime));
            data.Columns.Add("kc_odm", typeof(Decimal));
            data.Columns.Add("zustatek", typeof(Decimal));
            data.Columns.Add("prideleno", typeof(Decimal));
            data.Columns.Add("vyplaceno", typeof(Decimal));
            data.Columns.Add("k_rozdeleni", typeof(Decimal));
            data.Columns.Add("k_vyplaceni", typeof(Decimal));
            data.Columns.Add("ind_castec", typeof(Boolean));
            data.Columns.Add("ind_neschv", typeof(Boolean));
            data.Columns.Add("ind_cilodm", typeof(Boolean));
            #endregion

            // The finally block closes and disposes the reader even when reading or row building
            // throws; the same pattern closes every reader in this class.
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    Int32 il_idc, il_prav;
                    Decimal ll_cer, ll_prid;
                    String ls_odb;
                    DataRow row = data.NewRow();
                    // GetNullOrData helpers take a default as their third argument for DBNull; the
                    // Db-prefixed variants used elsewhere return a value ready for a DataRow,
                    // DBNull included.
                    il_idc = GetNullOrData.GetInt32(reader, "id", 0);
                    row["id"] = il_idc;
                    il_prav = GetNullOrData.GetInt32(reader, "por_prostredky", 0);
                    row["por_prostredky"] = il_prav;
                    //řetězec zobrazovaný v RCB podvýběru
                    ls_odb = GetNullOrData.GetString(reader, "popis", "", true);
                    row["nazev"] = ls_odb;
                    // Display text for the combo box: id, " - ", and the description cut to 90
                    // characters plus " ..." when longer, so a 120-character popis shows its first
                    // 90 characters.
                    row["nazev_rcb"] = il_idc.ToString() + " - " + (ls_odb.Length > 90 ? ls_odb.Substring(0, 90) + " ..." : ls_odb);
                    row["ukazatel"] = GetNullOrData.GetString(reader, "cil_1", null, true);
                    row["meritko"] = GetNullOrData.GetString(reader, "cil_2", null, true);

                    row["zadal"] = GetNullOrData.GetString(reader, "zadal", null, true);
                    row["dat_zad"] = GetNullOrData.GetDbDateTime(reader, "dat_zad");
                    row["dat_term"] = GetNullOrData.GetDbDateTime(reader, "dat_term");
                    // The ind_ flags are stored as small integers; only 1 counts as true, so 0 and
                    // NULL both read as false.
                    Boolean ib_castec = (GetNullOrData.GetInt16(reader, "ind_castec", 0) == 1);
                    row["ind_castec"] = ib_castec;
                    row["ind_neschv"] = (GetNullOrData.GetInt16(reader, "ind_neschv", 0) == 1);
                    Boolean ib_cil = (GetNullOrData.GetInt16(reader, "ind_cilodm", 0) == 1);
                    row["ind_cilodm"] = ib_cil;
                    // Odměna úkolu
                    Decimal ln_odm = GetNullOrData.GetDecimal(reader, "kc_odm", 0);
                    row["kc_odm"] = ln_odm;
                    // skup_str and kmen_str stay nullable here because Zustatek turns a null into
                    // an IS NULL condition rather than matching a value.
                    Int32? il_odb = GetNullOrData.GetInt32(reader, "skup_str");
                    String ls_odd2 = GetNullOrData.GetString(reader, "kmen_str", null, true);
                    

                    if (zustatky_na_odbor)
                    {
                        //zbytek na odměnu
                        String hash_key = SqlPrikaz.ValueToString(il_prav) + "_" + SqlPrikaz.ValueToString(il_odb) + "_" + SqlPrikaz.ValueToString(ls_odd2);
                        if (zaplacene[hash_key] == null) // Pokud neexistuje pozadavek na vypocet tohoto klice
                        {
                            // The out parameters of Zustatek carry the allocated total and the
                            // committed total, cached beside the balance so later rows with the
                            // same key reuse all three.
                            zustatky[hash_key] = UkolyOdmeny.Zustatek(il_prav, il_odb, ls_odd2, prostr, uk, out ll_prid, out ll_cer);
                            zaplacene[hash_key] = ll_cer;
                            prideleno[hash_key] = ll_prid;
                        }
                        row["zustatek"] = zustatky[hash_key];
                        row["prideleno"] = prideleno[hash_key];
                        row["vyplaceno"] = zaplacene[hash_key];
                    }
                    if (zustatky_na_ukol)
                    {
                        Decimal k_vyplaceni;
                        // The ind_castec flag of the task is what goes into the cilovy parameter
                        // of ZustatekNaUkolu and selects its calculation branch.
                        Decimal k_rozdeleni = UkolyOdmeny.ZustatekNaUkolu(il_idc, ln_odm, ib_castec, odm, out k_vyplaceni);
                        row["k_rozdeleni"] = k_rozdeleni;
                        row["k_vyplaceni"] = k_vyplaceni;
                    }

                    data.Rows.Add(row);
                }
            }
            finally
            {
                // A reader left null because ExecuteReader threw is skipped; otherwise it is
                // closed if still open, then disposed.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }
            return data;
        }

        /// <summary>
        /// Získá data s seznamem zaměstnanců přiřazených k úkolu, 
        /// včetně vazby na odměnu, pokus  u úkolu odměna přiřazena je
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable OsobyNaUkol(Int32 id_ukolu)
        {
            DataTable data = new DataTable("osoby_ukol");

            UkolyOdmeny2 t_ukol_odmena = new UkolyOdmeny2();
            UkolyOdmeny2.OsobaInfo oInfo = t_ukol_odmena.GetOsobaInfo();

            // The period window runs from AktObdobi to the value PosledniDen() gives for it; both
            // the employee and the employment must overlap that window.
            DateTime firstOfMonth = Globals.AktObdobi;
            DateTime lastOfMonth = Globals.AktObdobi.PosledniDen();

            // The task's skup_str decides the department filter below; a task without one, or an
            // id that matches no task, yields null and lists employees of every department.
            Int32? skupStrUkolu = SqlPrikaz.ExecuteScalarInt32("SELECT skup_str FROM ku_ukoly_ciselnik WHERE id = " + id_ukolu.ToString());

            String sql = "SELECT o.id, z.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, z.kmen_str, o.kc_odm, o.kc_vyplaceni, o.kc_posledni, o.obd_vyplaceni, o.dat_schvaleni FROM pracovnici z " +
                "INNER JOIN prac_pom p ON p.datum_nastupu <= " + SqlPrikaz.DateTimeToString(lastOfMonth) + " AND " +
                "( p.datum_ukonc is null OR p.datum_ukonc >= " + SqlPrikaz.DateTimeToString(firstOfMonth) + " ) AND p.os_cislo = z.os_cislo AND p.druh_pom = '1'" +
                "INNER JOIN stred s ON s.str = z.kmen_str " +
                "LEFT OUTER JOIN odmeny_ku_ukoly o ON o.id_cis_ukoly = " + id_ukolu.ToString() + " AND o.os_cislo = p.os_cislo AND o.cislo_pom = p.cislo_pom " +
                "WHERE z.datum_nastupu <= " + SqlPrikaz.DateTimeToString(lastOfMonth) + " AND " +
                "( z.datum_vystupu IS NULL OR z.datum_vystupu >= " + SqlPrikaz.DateTimeToString(firstOfMonth) + " )";
            if (skupStrUkolu != null)
            {
                // Administrator and Reditel see every department; others see employees of the
                // task's department plus those whose centre has no skup_str.
                if (oInfo.TypOsoby != UkolyOdmeny2.TypyOsob.Administrator && oInfo.TypOsoby != UkolyOdmeny2.TypyOsob.Reditel)
                {
                    sql += " AND ( s.skup_str = " + SqlPrikaz.ValueToString(skupStrUkolu) + " OR s.skup_str IS NULL ) ";
                }
            }
            sql += "ORDER BY z.prijmeni ASC, z.jmeno ASC, p.cislo_pom ASC";

            #region vložení sloupců
            data.Columns.Add("id", typeof(Int32));
            data.Columns.Add("cislo_pom", typeof(Int16));
            data.Columns.Add("os_cislo", typeof(Decimal));
            data.Columns.Add("kmen_str", typeof(String));
            data.Columns.Add("jmeno", typeof(String));
            data.Columns.Add("prijmeni", typeof(String));
            data.Columns.Add("prihlasen", typeof(Boolean));
            data.Columns.Add("kc_odm", typeof(Decimal));
            data.Columns.Add("kc_vyplaceni", typeof(Decimal));
            data.Columns.Add("zbyva_vyplatit", typeof(Decimal));
            data.Columns.Add("kc_posledni", typeof(Decimal));
            data.Columns.Add("obd_vyplaty", typeof(DateTime));
            data.Columns.Add("schvaleno", typeof(DateTime));
            #endregion

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    Decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    Int16 cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom", -1);
                    // Row-level rights are checked per employment, so one person can appear for
                    // one cislo_pom and be hidden for another.
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        DataRow row = data.NewRow();
                        Int32? id = GetNullOrData.GetInt32(reader, "id");
                        row["id"] = id != null ? (object)id : DBNull.Value;
                        // An assignment exists exactly when the joined odmeny_ku_ukoly row
                        // supplied an id.
                        row["prihlasen"] = id != null ? true : false;
                        row["os_cislo"] = os_cislo;
                        row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, "cislo_pom");
                        row["jmeno"] = GetNullOrData.GetDbString(reader, "jmeno", true);
                        row["prijmeni"] = GetNullOrData.GetDbString(reader, "prijmeni", true);
                        row["kmen_str"] = GetNullOrData.GetDbString(reader, "kmen_str", true);
                        row["obd_vyplaty"] = GetNullOrData.GetDbDateTime(reader, "obd_vyplaceni");
                        row["schvaleno"] = GetNullOrData.GetDbDateTime(reader, "dat_schvaleni");
                        Decimal kc_odm = GetNullOrData.GetDecimal(reader, "kc_odm", 0);
                        Decimal kc_vyplaceni = GetNullOrData.GetDecimal(reader, "kc_vyplaceni", 0);
                        Decimal kc_posledni = GetNullOrData.GetDecimal(reader, "kc_posledni", 0);
                        // Amount still open after what has been paid and what is now proposed:
                        // kc_odm 5000, kc_vyplaceni 2000 and kc_posledni 1000 leave 2000.
                        Decimal kc_zbyva = kc_odm - kc_vyplaceni - kc_posledni;
                        // A zero agreed or proposed amount shows as an empty cell, while
                        // kc_vyplaceni keeps an explicit 0.
                        row["kc_odm"] = kc_odm == 0 ? DBNull.Value : (object) kc_odm;
                        row["kc_vyplaceni"] = kc_vyplaceni;
                        row["zbyva_vyplatit"] = kc_zbyva;
                        row["kc_posledni"] = kc_posledni == 0 ? DBNull.Value : (object)kc_posledni;
                        data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Edits one assignment's agreed total, proposed partial amount and payout period. Any
        /// change also clears the approval date and approver, so an edited proposal must be
        /// approved again before VyplaceniOdmeny pays it. With all three arguments null nothing is
        /// sent and 0 is returned; otherwise the affected row count is returned.
        /// </summary>
        public static Int32 UpdateOdmeny(Int32 id_odmeny, Decimal? celkova, Decimal? castecna, DateTime? obdobi)
        {
            Int32 retval = 0;
            if (celkova != null || castecna != null || obdobi != null)
            {
                String sql = "UPDATE odmeny_ku_ukoly SET ";
                if (celkova != null)
                {
                    sql += "kc_odm = " + SqlPrikaz.ValueToString(celkova) + ", ";
                }
                if (castecna != null)
                {
                    sql += "kc_posledni = " + SqlPrikaz.ValueToString(castecna) + ", ";
                }
                if (obdobi != null)
                {
                    // The period is stored as the first day of the given month, the same value
                    // LzeVyplatitOdmeny and VyplatitOdmeny compare against with equality.
                    sql += "obd_vyplaceni = " + SqlPrikaz.DateTimeToString(((DateTime) obdobi).PrvniDen()) + ", ";
                }
                else
                {
                    // An omitted period clears the stored one, so calling with amounts only
                    // removes the assignment from any payout run.
                    sql += "obd_vyplaceni = null, ";
                }
                sql += "dat_schvaleni = null, schvalil = null ";
                sql += "WHERE id = " + SqlPrikaz.ValueToString(id_odmeny);
                retval = SqlPrikaz.ExecuteNonQuery(sql);
            }
            return retval;
        }

        /// <summary>
        /// Creates an assignment of an employee's employment to a task with all amounts zero. The
        /// task's description (cut to 100 characters), deadline and ind_castec flag are copied into
        /// the assignment. The {0} in the statement sits in the id column named in the
        /// InsertWithSerial call, whose result is returned.
        /// </summary>
        public static Int32 PrihlasitKUkolu(Int32 id_ukolu, Decimal os_cislo, Int16 cislo_pom)
        {
            String popis = SqlPrikaz.ExecuteScalarString("SELECT popis FROM ku_ukoly_ciselnik WHERE id = " + id_ukolu.ToString());
            popis = popis.Length > 100 ? popis.Substring(0, 100) : popis;
            DateTime? termin = SqlPrikaz.ExecuteScalarDateTime("SELECT dat_term FROM ku_ukoly_ciselnik WHERE id = " + id_ukolu.ToString());
            Int32? castecna = SqlPrikaz.ExecuteScalarInt32("SELECT ind_castec FROM ku_ukoly_ciselnik WHERE id = " + id_ukolu.ToString());
            String sql = "INSERT INTO odmeny_ku_ukoly(id_suma, id, id_cis_ukoly, os_cislo, cislo_pom, popis, termin, kc_odm, ind_castec, ind_vyplaceni, kc_vyplaceni, kc_posledni) " +
                "VALUES( " + SqlPrikaz.ValueToString(0) + ", {0}, " + SqlPrikaz.ValueToString(id_ukolu) + ", " + SqlPrikaz.ValueToString(os_cislo) + ", " + SqlPrikaz.ValueToString(cislo_pom) + ", " +
                SqlPrikaz.ValueToString(popis) + ", " + SqlPrikaz.ValueToString(termin) + ", " + SqlPrikaz.ValueToString(0) + ", " + SqlPrikaz.ValueToString(castecna) +  ", " +
                SqlPrikaz.ValueToString(0) + ", " + SqlPrikaz.ValueToString(0m) + ", " + SqlPrikaz.ValueToString(0m) + " )";
            // Pokus o vlozeni
            return SqlPrikaz.InsertWithSerial(sql, "odmeny_ku_ukoly", "id");
        }

        /// <summary>
        /// Pays out one assignment's proposal. Returns 0 when there is nothing to pay: no matching
        /// row (amounts stay 0), no proposal, a proposal that would exceed the agreed total, or an
        /// unapproved proposal. Returns -1 on a failed write, otherwise the id of the new
        /// ku_odmeny_vypl row. errorMessage is set for the over-limit case and for every -1.
        /// </summary>
        public static Int32 VyplaceniOdmeny(Int32 id_odmeny, ref String errorMessage)
        {
            String sql = "SELECT o.os_cislo, o.cislo_pom, p.prac_str, o.kc_odm, o.kc_vyplaceni, o.kc_posledni, o.obd_vyplaceni, o.dat_schvaleni, o.schvalil, u.popis FROM odmeny_ku_ukoly o " +
                "INNER JOIN prac_pom p ON p.os_cislo = o.os_cislo AND p.cislo_pom = o.cislo_pom " +
                "LEFT OUTER JOIN ku_ukoly_ciselnik u ON u.id = o.id_cis_ukoly " +
                "WHERE o.id = " + id_odmeny.ToString();
            Int32 id_vypl = 0;
            Decimal ln_odm = 0, ln_vyplaceno = 0, ln_cast = 0, os_cislo = 0;
            Int16 cislo_pom = 0;
            String ls_prac = "", ls_popis = "";
            DateTime? udatum = null, schvaleni = null;
            String schvalil = null;
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                // Only the first row is read; the INNER JOIN to prac_pom drops assignments without
                // a matching employment, and those then fall into the zero case below.
                if (reader.Read())
                {
                    ln_odm = GetNullOrData.GetDecimal(reader, "kc_odm", 0);
                    ln_vyplaceno = GetNullOrData.GetDecimal(reader, "kc_vyplaceni", 0);
                    ln_cast = GetNullOrData.GetDecimal(reader, "kc_posledni", 0);
                    os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom", 0);
                    ls_prac = GetNullOrData.GetString(reader, "prac_str", true);
                    udatum = GetNullOrData.GetDateTime(reader, "obd_vyplaceni");
                    schvaleni = GetNullOrData.GetDateTime(reader, "dat_schvaleni");
                    schvalil = GetNullOrData.GetString(reader, "schvalil", true);
                    ls_popis = GetNullOrData.GetString(reader, "popis", true);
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
            // Without a proposed amount the method returns 0 and writes nothing.
            if (ln_cast != 0)
            {
                // The proposal must fit the agreed total: kc_odm 10000 with 8000 already paid
                // rejects a proposal of 3000 but accepts 2000.
                if (ln_odm < ln_vyplaceno + ln_cast)
                {
                    errorMessage = ReadGlobalResource.ZmenaTextu("[%Zaměstnance {0} nelze vyplatit. Vyplácená odměna přesáhla celkovou odměnu na úkol%]", os_cislo);
                    return 0;
                }
                // Vyplaceno plus cast jenom pokud byla dana jako schvalena
                ln_vyplaceno += !schvaleni.HasValue ? 0 : ln_cast;
                // The proposal and approval are cleared whether or not it was approved, so an
                // unapproved proposal is dropped without payment. With 4000 paid and 3000
                // proposed, an approved proposal stores 7000 and an unapproved one leaves 4000.
                sql = "UPDATE odmeny_ku_ukoly SET kc_vyplaceni = " + SqlPrikaz.ValueToString(ln_vyplaceno) + 
                    ", kc_posledni = " + SqlPrikaz.ValueToString(0) + 
                    ", dat_schvaleni = " + SqlPrikaz.ValueToString((DateTime?)null) + 
                    ", schvalil = " + SqlPrikaz.ValueToString((String)null) + 
                    " WHERE id = " + SqlPrikaz.ValueToString(id_odmeny);
                Int32 ret = SqlPrikaz.ExecuteNonQuery(sql);
                // Zero affected rows means the assignment row was not updated; nothing has been
                // inserted at this point.
                if (ret < 1)
                {
                    errorMessage = ReadGlobalResource.ZmenaTextu("[%U zaměstnance {0} došlo k chybě při vyplácení odměny! Nedošlo k aktualizaci záznamu v tabulce:%] odmeny_ku_ukoly!", os_cislo);
                    return -1;
                }
                else if (ret != 0 && schvaleni.HasValue)
                {
                    // The payout row is dated to the stored period: vznik and datum take
                    // obd_vyplaceni, dat_do one month later less one day, and vytvoril is the
                    // approver. The kod value depends on whether the task description contains
                    // either of the two phrases tested, case-insensitively.
                    sql = "INSERT INTO odmeny( os_cislo, cislo_pom, prac_str, kod, c_dokladu, tarif, odprac_hod, castka, vznik, dat_do, dny, datum, vytvoril) VALUES( " +
                        SqlPrikaz.ValueToString(os_cislo) + ", " + SqlPrikaz.ValueToString(cislo_pom) + ", " + SqlPrikaz.ValueToString(ls_prac) + ", " +
                        SqlPrikaz.ValueToString(ls_popis.ToLower().Contains("jubileum 50") || ls_popis.ToLower().Contains("odchod do důchodu") ? 345 : 383) + ", " +
                        "{0}, " + SqlPrikaz.ValueToString(0m) + ", " + SqlPrikaz.ValueToString(0m) + ", " + SqlPrikaz.ValueToString(ln_cast) + ", " +
                        SqlPrikaz.ValueToString(udatum) + ", " + SqlPrikaz.ValueToString(((DateTime)udatum).AddMonths(1).AddDays(-1)) + ", " + 
                        SqlPrikaz.ValueToString(0m) + ", " + SqlPrikaz.ValueToString(udatum) + ", " + SqlPrikaz.ValueToString(schvalil) + " )";
                    // Pokus o vlozeni
                    id_vypl = SqlPrikaz.InsertWithSerial(sql, "odmeny", "c_dokladu");
                    if (id_vypl > 0)
                    {
                        // Links the payout to the assignment together with the amount, period,
                        // approval date and approver read before the update cleared them on the
                        // assignment.
                        sql = "INSERT INTO ku_odmeny_vypl( id, id_odm, c_dokladu, kc_castka, obd_vyplaceni, dat_schvaleni, schvalil ) VALUES( " + 
                            "{0}, " + SqlPrikaz.ValueToString(id_odmeny) + ", " + SqlPrikaz.ValueToString(id_vypl) + ", " +
                            SqlPrikaz.ValueToString(ln_cast) + ", " + SqlPrikaz.ValueToString(udatum) + ", " + SqlPrikaz.ValueToString(schvaleni) + ", " + SqlPrikaz.ValueToString(schvalil) + " )";
                        // Pokus o vlozeni
                        id_vypl = SqlPrikaz.InsertWithSerial(sql, "ku_odmeny_vypl", "id");
                        // These inserts run after the assignment row was already updated, so a -1
                        // from here is returned with kc_posledni already cleared on that row.
                        if (id_vypl < 1)
                        {
                            errorMessage = ReadGlobalResource.ZmenaTextu("[%U zaměstnance {0} došlo k chybě při vyplácení odměny! Nedošlo ke vložení záznamu do tabulky:%] ku_odmeny_vypl!", os_cislo);
                            return -1;
                        }
                    }
                    else
                    {
                        errorMessage = ReadGlobalResource.ZmenaTextu("[%U zaměstnance {0} došlo k chybě při vyplácení odměny! Nedošlo ke vložení záznamu do tabulky:%] odmeny!", os_cislo);
                        return -1;
                    }
                }
            }
            return id_vypl;
        }

        /// <summary>
        /// Lists recorded payouts, optionally for one month. All joins are outer, so a payout whose
        /// document, assignment or employee row is missing still appears with those columns empty,
        /// unless the rights check on its os_cislo and cislo_pom filters it out.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable VyplaceneOdmeny(DateTime? obdobi)
        {
            DataTable data = new DataTable("vyplacene_odm");
            if (obdobi != null)
                obdobi = new DateTime(((DateTime)obdobi).Year, ((DateTime) obdobi).Month, 1);
            String sql = "SELECT v.id, v.id_odm, v.c_dokladu, v.kc_castka, v.obd_vyplaceni, v.dat_schvaleni, " +
                "ou.os_cislo, ou.cislo_pom, z.kmen_str, o.kod, ou.popis, z.jmeno, z.prijmeni " +
                "FROM ku_odmeny_vypl v " +
                "LEFT OUTER JOIN odmeny o ON o.c_dokladu = v.c_dokladu " +
                "LEFT OUTER JOIN odmeny_ku_ukoly ou ON ou.id = v.id_odm " +
                "LEFT OUTER JOIN pracovnici z ON z.os_cislo = ou.os_cislo " +
                "WHERE 1 = 1";
            if (obdobi != null)
                sql += " AND v.obd_vyplaceni >= " + SqlPrikaz.ValueToString(obdobi) + " AND v.obd_vyplaceni <= " + SqlPrikaz.ValueToString(((DateTime)obdobi).AddMonths(1).AddDays(-1));

            data.Columns.Add("id", typeof(Int32));
            data.Columns.Add("id_odm", typeof(Int32));
            data.Columns.Add("c_dokladu", typeof(Int32));
            data.Columns.Add("os_cislo", typeof(Decimal));
            data.Columns.Add("cislo_pom", typeof(Int16));
            data.Columns.Add("kmen_str", typeof(String));
            data.Columns.Add("jmeno", typeof(String));
            data.Columns.Add("prijmeni", typeof(String));
            data.Columns.Add("kod", typeof(Int16));
            data.Columns.Add("kc_castka", typeof(Decimal));
            data.Columns.Add("popis", typeof(String));
            data.Columns.Add("obd_vyplaceni", typeof(DateTime));
            data.Columns.Add("dat_schvaleni", typeof(DateTime));
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    Decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    // A missing employment number falls back to -1 before the rights check, like
                    // in the other per-employment lists.
                    Int16 cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom", -1);
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        DataRow row = data.NewRow();
                        row["id"] = GetNullOrData.GetDbInt32(reader, "id");
                        row["id_odm"] = GetNullOrData.GetDbInt32(reader, "id_odm");
                        row["c_dokladu"] = GetNullOrData.GetDbInt32(reader, "c_dokladu");
                        row["os_cislo"] = os_cislo;
                        row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, "cislo_pom");
                        row["kmen_str"] = GetNullOrData.GetDbString(reader, "kmen_str");
                        row["jmeno"] = GetNullOrData.GetDbString(reader, "jmeno");
                        row["prijmeni"] = GetNullOrData.GetDbString(reader, "prijmeni");
                        row["kod"] = GetNullOrData.GetDbInt16(reader, "kod");
                        row["kc_castka"] = GetNullOrData.GetDbDecimal(reader, "kc_castka");
                        row["popis"] = GetNullOrData.GetDbString(reader, "popis");
                        row["obd_vyplaceni"] = GetNullOrData.GetDbDateTime(reader, "obd_vyplaceni");
                        row["dat_schvaleni"] = GetNullOrData.GetDbDateTime(reader, "dat_schvaleni");
                        data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Approves a batch of assignments with today's date and the current user. An empty list
        /// returns 0 without a query; otherwise the affected row count is returned, and duplicate
        /// ids in the list do not change it.
        /// </summary>
        public static Int32 SchvaleniOdmeny(List<Int32> id_odmeny)
        {
            if (id_odmeny.Count > 0)
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                // Serialising a list of integers gives text like "[12,15]", which becomes the IN
                // list "12,15" once the brackets are removed.
                String s_id_odmeny = js.Serialize(id_odmeny);
                // Odebereme hranate zavorky [] na zacatku a konci pole
                s_id_odmeny = s_id_odmeny.Substring(1, s_id_odmeny.Length - 2);
                return SqlPrikaz.ExecuteNonQuery(
                    "UPDATE odmeny_ku_ukoly SET dat_schvaleni = " + SqlPrikaz.ValueToString(DateTime.Now.Date) +
                    ", schvalil = " + SqlPrikaz.ValueToString(Globals.User) +
                    " WHERE id IN ( " + s_id_odmeny + " )");
            }
            return 0;
        }

        /// <summary>
        /// Checks a payout period before VyplatitOdmeny runs. Proposals of that period (kc_posledni
        /// above zero) that are approved are counted and the count is returned. Unapproved ones are
        /// gathered as distinct employee numbers and distinct assignment ids into an HTML warning
        /// placed in errrorMesage; when every proposal is approved, errrorMesage is left untouched.
        /// </summary>
        public static Int32 LzeVyplatitOdmeny(DateTime obdobi, ref String errrorMesage)
        {
            Int32 try_export = 0; 
            // The period is compared with equality, so obdobi must be the first-day value
            // UpdateOdmeny stores.
            String sql = "SELECT o.id, o.os_cislo, o.dat_schvaleni FROM odmeny_ku_ukoly o " +
                "WHERE o.obd_vyplaceni = " + SqlPrikaz.DateTimeToString(obdobi) + " AND o.id IS NOT NULL AND o.kc_posledni > 0";
            
            List<Decimal> poddebva = new List<Decimal>();
            List<Int32> odmeny = new List<Int32>();
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    // The query excludes a null id, so Value is safe for id; os_cislo has no such
                    // guard in the query.
                    Int32 id = GetNullOrData.GetInt32(reader, "id").Value;
                    Decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo").Value;
                    DateTime? dat_schvaleni = GetNullOrData.GetDateTime(reader, "dat_schvaleni");
                    if (dat_schvaleni == null)
                    {
                        // An employee with several unapproved proposals is listed once, while each
                        // proposal id is listed.
                        if (!poddebva.Contains(os_cislo))
                            poddebva.Add(os_cislo);
                        if (!odmeny.Contains(id))
                            odmeny.Add(id);
                    }
                    else
                    {
                        try_export++;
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
            JavaScriptSerializer js = new JavaScriptSerializer();
            if (poddebva.Count > 0 || odmeny.Count > 0)
            {
                // The serialised arrays get a space after each comma, so [1001,1002] reads [1001,
                // 1002] in the message.
                errrorMesage = "Osobní čísla:<br\\>" + js.Serialize(poddebva).Replace(",", ", ") + "<br\\><br\\>mají neschválené odměny:<br\\>" + js.Serialize(odmeny).Replace(",", ", ") + "<br\\><br\\> Navržené neschválené odměny budou vymazány. Chcete pokračovat ve vyplacení?";
            }
            return try_export;
        }

        /// <summary>
        /// Pays every proposal of the given period by calling VyplaceniOdmeny per assignment, while
        /// this method's own reader is still open. Returns how many were paid. Messages from
        /// skipped proposals accumulate in errMessage. The first -1 stops the run, leaving earlier
        /// payouts in place and returning their count with a bold stop notice appended.
        /// </summary>
        public static Int32 VyplatitOdmeny(DateTime obdobi, ref String errMessage)
        {
            Int32 num_of = 0;
            Int32 retval = 0;

            String sql = "SELECT o.id FROM odmeny_ku_ukoly o " +
                "WHERE o.obd_vyplaceni = " + SqlPrikaz.DateTimeToString(obdobi) + " AND o.id IS NOT NULL AND o.kc_posledni > 0";
            String message = "";
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    Int32 id = GetNullOrData.GetInt32(reader, "id").Value;
                    String err = "";
                    retval = UkolyOdmeny.VyplaceniOdmeny(id, ref err);
                    // A hard failure ends the loop; proposals not yet reached keep their
                    // kc_posledni and can be paid by a later run.
                    if (retval == -1)
                    {
                        message = message + "<br\\><b>- " + err + "<br\\><br\\>VYPLÁCENÍ ODMĚN NEBYLO DOKONČENO!</b>";
                        errMessage = message;
                        return num_of;
                    }
                    else
                    {
                        // A 0 result with a message (such as a proposal over the agreed total) is
                        // collected as a bullet line, while 0 without a message, like an
                        // unapproved proposal, adds nothing.
                        message += String.IsNullOrEmpty(err) ? err : "- " + err + "<br\\>";
                    }
                    // Only a positive id of the new link row counts as paid; unapproved proposals
                    // return 0 and are not counted.
                    if (retval > 0)
                    {
                        num_of++;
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
            errMessage = message;
            return num_of;
        }

        /// <summary>
        /// Removes one assignment by its id, with no check for payments already made from it.
        /// </summary>
        public static void OdhlasitKUkolu(Int32 id)
        {
            SqlPrikaz.ExecuteNonQuery("DELETE FROM odmeny_ku_ukoly WHERE id = " + id.ToString());
        }

        #region Ukol editace a zadani
        /// <summary>
        /// Edits a task's flags, texts, deadline and reward. Returns the affected row count, or 0
        /// with errorMessage set when validation fails. Messages here stay in their bracketed
        /// resource form rather than going through ReadGlobalResource.ZmenaTextu.
        /// </summary>
        public static Int32 UpdateUkol(
            // Identifikacni udaj
            Int32 original_id,
            // Editovane udaje
            Boolean cil_odm,
            Boolean cast_pln,
            String nazev,
            String cil1,
            String cil2,
            DateTime? termin,
            Decimal? odmena,
            ref String errorMessage)
        {
            // Oriznuti na urovne databaze
            nazev = nazev == null ? nazev : nazev.Trim();
            // Texts are trimmed, then cut to 250 characters; null stays null, and a name that
            // trims to empty fails the check below.
            nazev = nazev != null && nazev.Length > 250 ? nazev.Substring(0, 250) : nazev;
            cil1 = cil1 == null ? cil1 : cil1.Trim();
            cil1 = cil1 != null && cil1.Length > 250 ? cil1.Substring(0, 250) : cil1;
            cil2 = cil2 == null ? cil2 : cil2.Trim();
            cil2 = cil2 != null && cil2.Length > 250 ? cil2.Substring(0, 250) : cil2;
            // Validace
            // [%Pole Název musí být vyplněno%]
            if (String.IsNullOrEmpty(nazev))
            {
                errorMessage = "[%Pole Název musí být vyplněno%]";
                return 0;
            }
            // [%V případě mimořádné odměny musí být pole Odměna vyplněno%]
            if ((odmena == null || odmena == 0) && !cil_odm)
            {
                errorMessage = "[%V případě mimořádné odměny musí být pole Odměna vyplněno%]";
                return 0;
            }
            // [%Nelze přiřadit větší odměnu než je zůstatek%]
            if (odmena != null)
            {
                String sql = "SELECT por_prostredky, kc_odm, kmen_str, skup_str FROM ku_ukoly_ciselnik WHERE id = " + original_id.ToString();
                IDataReader reader = null;
                try
                {
                    reader = SqlPrikaz.ExecuteReader(sql);
                    if (reader.Read())
                    {
                        Int32 por = GetNullOrData.GetInt32(reader, "por_prostredky", 0);
                        Int32? skup = GetNullOrData.GetInt32(reader, "skup_str");
                        String kmen = GetNullOrData.GetString(reader, "kmen_str", null, true);
                        Decimal odm = GetNullOrData.GetDecimal(reader, "kc_odm", 0);
                        Decimal after_adding, before_adding;
                        // Null tables make Zustatek load fresh allocation and task data, so the
                        // check sees the current database state.
                        Decimal zustatek = UkolyOdmeny.Zustatek(por, skup, kmen, null, null, out after_adding, out before_adding);
                        // The task's current amount is already counted as committed in the
                        // balance, so it is added back: balance 5000 and current 2000 allow up to
                        // 7000. A task id with no row skips this check.
                        if (odmena > zustatek + odm)
                        {
                            errorMessage = "[%Nelze přiřadit větší odměnu než je zůstatek%]";
                            return 0;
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
            }
            // Update
            String updatesql = "UPDATE ku_ukoly_ciselnik SET ind_cilodm = " +
                SqlPrikaz.ValueToString(cil_odm ? 1 : (Int32?)null) +
                ", ind_castec = " + SqlPrikaz.ValueToString(cast_pln ? 1 : (Int32?)null) +
                ", popis = " + SqlPrikaz.ValueToString(nazev) +
                ", cil_1 = " + SqlPrikaz.ValueToString(cil1) +
                ", cil_2 = " + SqlPrikaz.ValueToString(cil2) +
                ", dat_term = " + SqlPrikaz.ValueToString(termin) +
                ", kc_odm = " + SqlPrikaz.ValueToString(odmena) +
                " WHERE id = " + SqlPrikaz.ValueToString(original_id);
            return SqlPrikaz.ExecuteNonQuery(updatesql);
        }

        /// <summary>
        /// Creates a task in an allocation block with the same trimming and validation as
        /// UpdateUkol. The current user is stored as zadal and today as dat_zad. Returns the
        /// InsertWithSerial result, or 0 with errorMessage set.
        /// </summary>
        public static Int32 InsertUkol(
            // Identifikacni udaj - prostredky
            Int32 por_prostredky,
            // Editovane udaje
            String popis,
            String cil1,
            String cil2,
            String kmen_str,
            DateTime? dat_term,
            Decimal? kc_odm,
            Boolean castec,
            Boolean cilove,
            Int32 skup_str,
            ref String errorMessage)
        {
            // Oriznuti na urovne databaze  
            popis = popis == null ? popis : popis.Trim();
            popis = popis != null && popis.Length > 250 ? popis.Substring(0, 250) : popis;
            cil1 = cil1 == null ? cil1 : cil1.Trim();
            cil1 = cil1 != null && cil1.Length > 250 ? cil1.Substring(0, 250) : cil1;
            cil2 = cil2 == null ? cil2 : cil2.Trim();
            cil2 = cil2 != null && cil2.Length > 250 ? cil2.Substring(0, 250) : cil2;
            // Validace
            // [%Pole Název musí být vyplněno%]
            if (String.IsNullOrEmpty(popis))
            {
                errorMessage = "[%Pole Název musí být vyplněno%]";
                return 0;
            }
            // [%V případě mimořádné odměny musí být pole Odměna vyplněno%]
            if ((kc_odm == null || kc_odm == 0) && !cilove)
            {
                errorMessage = "[%V případě mimořádné odměny musí být pole Odměna vyplněno%]";
                return 0;
            }
            // [%Nelze přiřadit větší odměnu než je zůstatek%]
            if (kc_odm != null)
            {
                Decimal after_adding, before_adding;
                Decimal zustatek = UkolyOdmeny.Zustatek(por_prostredky, skup_str, kmen_str, null, null, out after_adding, out before_adding);
                // A new task has nothing committed yet, so the reward must fit the plain balance
                // of its block, department and section.
                if (kc_odm > zustatek)
                {
                    errorMessage = "[%Nelze přiřadit větší odměnu než je zůstatek%]";
                    return 0;
                }
            }
            // Insert - ID pomoci serial
            String insertsql = "INSERT INTO ku_ukoly_ciselnik( id, por_prostredky, popis, cil_1, cil_2, kmen_str, prac_str, zadal, dat_zad, dat_term, kc_odm, ind_castec, ind_cilodm, skup_str ) " +
                "VALUES( {0}, " + SqlPrikaz.ValueToString(por_prostredky) +
                ", " + SqlPrikaz.ValueToString(popis) +
                ", " + SqlPrikaz.ValueToString(cil1) +
                ", " + SqlPrikaz.ValueToString(cil2) +
                ", " + SqlPrikaz.ValueToString(kmen_str) +
                ", " + SqlPrikaz.ValueToString((String)null) +
                ", " + SqlPrikaz.ValueToString(Globals.User) +
                ", " + SqlPrikaz.ValueToString(DateTime.Now.Date) +
                ", " + SqlPrikaz.ValueToString(dat_term) +
                ", " + SqlPrikaz.ValueToString(kc_odm) +
                ", " + SqlPrikaz.ValueToString(castec ? 1 : (Int32?)null) +
                ", " + SqlPrikaz.ValueToString(cilove ? 1 : (Int32?)null) +
                ", " + SqlPrikaz.ValueToString(skup_str) +          
                " )";
            return SqlPrikaz.InsertWithSerial(insertsql, "ku_ukoly_ciselnik", "id");
        }

        /// <summary>
        /// Odstraneni zaznamu z ku_ukoly_ciselnik
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static Int32 DeleteUkol(Int32 id, ref String errorMessage)
        {
            // Refuses with an appended message when CanDeleteUkol does; otherwise dependent rows
            // go first, and the return value sums the rows deleted from all three tables.
            if (!CanDeleteUkol(id, ref errorMessage)) return 0;
            String sol = "DELETE FROM odmeny_ku_ukoly WHERE id_cis_ukoly = " + id.ToString(); // Musi se smazat nejdrive pro vazbu FK
            Int32 retval = SqlPrikaz.ExecuteNonQuery(sol);
            sol = "DELETE FROM ku_ukoly_cis_obsah WHERE id_ciselnik = " + id.ToString(); // Musi se smazat nejdrive pro vazbu FK
            retval += SqlPrikaz.ExecuteNonQuery(sol);
            sol = "DELETE FROM ku_ukoly_ciselnik WHERE id = " + id.ToString();
            retval += SqlPrikaz.ExecuteNonQuery(sol);
            return retval;
        }
       
        /// <summary>
        /// Appends rather than assigns errorMessage, each message ending in a line break, so a
        /// caller deleting several tasks can collect all refusals. The first check already refuses
        /// any task with at least one assignment.
        /// </summary>
        public static Boolean CanDeleteUkol(Int32 id, ref String errorMessage)
        {
            if(SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM odmeny_ku_ukoly WHERE id_cis_ukoly = " + id.ToString(), 0) > 0)
            {
                errorMessage += ReadGlobalResource.ZmenaTextu("[%Úkol {0} nelze smazat, již k němu byli přihlášeni zaměstnanci%]<br />", id);
                return false;
            }
            if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM odmeny_ku_ukoly WHERE id_cis_ukoly = " + id.ToString() + " AND kc_vyplaceni <> 0 AND kc_vyplaceni IS NOT NULL", 0) > 0)
            {
                errorMessage += ReadGlobalResource.ZmenaTextu("[%Úkol {0} nelze smazat, již z něj byly vyplaceny prostředky%]<br />", id);
                return false;
            }
            if (SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM odmeny_ku_ukoly WHERE id_cis_ukoly = " + id.ToString() + " AND kc_posledni <> 0 AND kc_posledni IS NOT NULL", 0) > 0)
            {
                errorMessage += ReadGlobalResource.ZmenaTextu("[%Úkol {0} nelze smazat, již z něj bylo navrženo vyplacení prostředků%]<br />", id);
                return false;
            }
            return true;
        }
        #endregion

        #region zadaci lest
        /// <summary>
        /// Convenience overload for binding that lists target tasks only.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable ZadavaciList(Decimal os_cislo, Int16? cislo_pom)
        {
            return ZadavaciList(os_cislo, cislo_pom, true);
        }

        /// <summary>
        /// Lists one employee's assignments that have an agreed non-zero amount and nothing paid
        /// yet, optionally only for one employment and only target or only extraordinary tasks. A
        /// null cilove applies no task-type filter.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable ZadavaciList(Decimal os_cislo, Int16? cislo_pom, Boolean? cilove)
        {
            String sql = "SELECT c.popis, c.cil_1, c.cil_2, c.dat_term, o.kc_odm FROM odmeny_ku_ukoly o, ku_ukoly_ciselnik c WHERE o.id_cis_ukoly = c.id";
            if (cilove != null)
            {
                if ((Boolean)cilove)
                    sql += " AND c.ind_cilodm = 1";
                else
                    sql += " AND ( c.ind_cilodm <> 1 OR c.ind_cilodm IS NULL )";
            }
            sql += " AND o.kc_odm <> 0 AND o.kc_odm IS NOT NULL AND ( o.kc_vyplaceni = 0 OR o.kc_vyplaceni IS NULL ) AND o.os_cislo = " + SqlPrikaz.ValueToString(os_cislo);
            if (cislo_pom != null)
            {
                sql += " AND o.cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom);
            }
            DataTable data = new DataTable("ZadavaciList");
            data.Columns.Add("popis", typeof(String));
            data.Columns.Add("ukazatel", typeof(String));
            data.Columns.Add("meritko", typeof(String));
            data.Columns.Add("termin", typeof(DateTime));
            data.Columns.Add("kc_odm", typeof(Decimal));
            data.Columns.Add("poradi", typeof(Int32));
            IDataReader reader = null;
            try
            {    
                reader = SqlPrikaz.ExecuteReader(sql);
                // poradi numbers rows from 1 in the order the reader returns them; the query sets
                // no ORDER BY.
                Int32 index = 1;
                while (reader.Read())
                {
                    DataRow row = data.NewRow();
                    row["popis"] = GetNullOrData.GetDbString(reader, "popis", true);
                    row["ukazatel"] = GetNullOrData.GetDbString(reader, "cil_1", true);
                    row["meritko"] = GetNullOrData.GetDbString(reader, "cil_2", true);
                    row["termin"] = GetNullOrData.GetDbDateTime(reader, "dat_term");
                    row["kc_odm"] = GetNullOrData.GetDbDecimal(reader, "kc_odm");
                    row["poradi"] = index;
                    index++;
                    data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Per-employee totals of proposals for the current period, with a reason text chosen from
        /// the mix of target and extraordinary tasks. Role decides the filter: Uzivatel gets
        /// nothing, Zamestnanec and VedouciOddeleni are restricted to their own unit and forced to
        /// the "odmeny" variant, Administrator filters by the given department and block, and any
        /// other role is unrestricted.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SestNavrhSum(Int32? aSkupStr, Int32? aProstredky, String aVarianta)
        {
            DataTable data = new DataTable("NavrhNaOdm");
            UkolyOdmeny2 t_ukol_odmena = new UkolyOdmeny2();
            UkolyOdmeny2.OsobaInfo oInfo = t_ukol_odmena.GetOsobaInfo();
            // An Administrator who has picked neither department nor block gets an empty table
            // with no columns.
            if (aSkupStr == null && aProstredky == null && oInfo.TypOsoby == UkolyOdmeny2.TypyOsob.Administrator)
            {
                return data; // Sestavu chceme vypocitat jen pokud je osoba z odboru (Zamestnanec) nebo je to Spravce a je ziskany pozadovany odbor a prostredky
            }
            String sql = "SELECT o.os_cislo, z.prijmeni, z.jmeno, z.titul, z.titul_za, SUM(o.kc_posledni) AS sum_odm, SUM(c.ind_cilodm) AS sum_cil, COUNT(*) AS radky FROM odmeny_ku_ukoly o, ku_ukoly_ciselnik c, pracovnici z, stred s WHERE o.id_cis_ukoly = c.id AND z.os_cislo = o.os_cislo AND s.str = z.kmen_str AND o.kc_posledni <> 0 AND o.kc_posledni IS NOT NULL AND o.obd_vyplaceni = " + SqlPrikaz.DateTimeToString(Globals.AktObdobi);
            switch (oInfo.TypOsoby)
            {
                case (UkolyOdmeny2.TypyOsob.Administrator):
                    // Both filters hang on aSkupStr alone; aProstredky is cast to Int32 whenever
                    // aSkupStr has a value.
                    if (aSkupStr != null)
                    {
                        sql += " AND s.skup_str = " + ((Int32)aSkupStr).ToString();
                        sql += " AND c.por_prostredky = " + ((Int32)aProstredky).ToString();
                    }
                    break;
                case (UkolyOdmeny2.TypyOsob.Uzivatel):
                    return data;
                case (UkolyOdmeny2.TypyOsob.Zamestnanec):
                    aVarianta = "odmeny";
                    sql += " AND s.skup_str = " + SqlPrikaz.ValueToString(oInfo.SkupStr);
                    // Year times 1000 plus 2 is the block excluded for Zamestnanec, per the note
                    // on this line.
                    sql += " AND c.por_prostredky <> " + (Globals.AktObdobi.Year * 1000 + 2).ToString(); // se sestava nezobrazuj ukoly do projektu sablon
                    break;
                case UkolyOdmeny2.TypyOsob.VedouciOddeleni:
                    aVarianta = "odmeny";
                    sql += " AND s.skup_str = " + SqlPrikaz.ValueToString(oInfo.SkupStr) + " AND z.kmen_str = " + SqlPrikaz.ValueToString(oInfo.KmenStr);
                    break;
            }
            // Variants split tasks by their description: "odchod_duchod" and "jubileum_50" keep
            // tasks containing the phrase, "odmeny" keeps tasks containing neither, and any other
            // non-null value adds no filter.
            if(aVarianta != null)
            {
                if (aVarianta == "odchod_duchod")
                {
                    sql +=" AND LOWER(c.popis) LIKE '%odchod do důchodu%'";
                }   
                else if (aVarianta == "jubileum_50")
                {
                    sql+=" AND LOWER(c.popis) LIKE '%jubileum 50%'";
                }
                else if (aVarianta == "odmeny")
                {
                    sql+=" AND LOWER(c.popis) NOT LIKE '%odchod do důchodu%' AND LOWER(c.popis) NOT LIKE '%jubileum 50%'";
                }
            }
            sql +=" GROUP BY o.os_cislo, z.prijmeni, z.jmeno, z.titul, z.titul_za";
            sql +=" ORDER BY z.prijmeni, z.jmeno";

            data.Columns.Add("os_cislo", typeof(Decimal));
            data.Columns.Add("jmeno", typeof(String));
            data.Columns.Add("sum_odm", typeof(Decimal));
            data.Columns.Add("sum_cil", typeof(Int32));
            data.Columns.Add("radky", typeof(Int32));
            data.Columns.Add("duvod", typeof(String));

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    Decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    String jmeno = GetNullOrData.GetString(reader, "prijmeni", "");
                    String jmeno2 = GetNullOrData.GetString(reader, "jmeno", "");
                    String titul = GetNullOrData.GetString(reader, "titul", "");
                    String titul_za = GetNullOrData.GetString(reader, "titul_za", "");
                    // Display name reads os_cislo, " - ", optional title, first name, surname and
                    // optional trailing title after a comma; it is built before the rights check,
                    // which here takes only os_cislo.
                    String full_name = os_cislo.ToString() + " - ";
                    if (titul.Length > 0) full_name += titul + " ";
                    full_name += jmeno2 + " " + jmeno;
                    if (titul_za.Length > 0) full_name += ", " + titul_za;

                    if (Globals.RadkovePrava.OsCislo(os_cislo))
                    {

                        DataRow row = data.NewRow();

                        // sum_cil is SUM over ind_cilodm, which holds 1 or NULL, so it counts the
                        // target tasks among the grouped rows; a NULL sum reads as 0.
                        Int32 ll_cil = GetNullOrData.GetInt32(reader, "sum_cil", 0);
                        Int32 ll_rad = GetNullOrData.GetInt32(reader, "radky", 0);

                        row["os_cislo"] = os_cislo;
                        row["jmeno"] = full_name;
                        row["sum_odm"] = GetNullOrData.GetDbDecimal(reader, "sum_odm");
                        row["sum_cil"] = ll_cil;
                        row["radky"] = ll_rad;

                        // Reason by mix: no target rows gives one text, all rows target gives
                        // another, and a mix (3 rows, 1 target) gives the combined text.
                        if (ll_cil == 0)
                        {
                            row["duvod"] = "[%Za splnění zvláště významných a mimořádných úkolů%]";
                        }
                        else if (ll_cil == ll_rad)
                        {
                            row["duvod"] = "[%Za splnění mimořádně náročných úkolů%]";
                        }
                        else
                        {
                            row["duvod"] = "[%Za splnění mimořádně náročných a zvláště významných úkolů%]";
                        }

                        data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Report of assignments per person, optionally narrowed by rok matched anywhere in
        /// por_prostredky. The first half of the UNION shows paid assignments with the name and
        /// centre the employee had in the payout period; the second adds assignments without any
        /// payout using current employee data. The listed prac_kateg values are excluded in both
        /// halves.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SestPrehledPoLidech(String rok)
        {
            DataTable data = new DataTable("PrehledPoLidech");

            #region Dotaz

            // The CTE unions current employees, dated with par_mzdy.datum_prvni, with dated
            // records from prac_zal, so the join on z.datum = v.obd_vyplaceni picks the employee
            // row matching each payout period.
            String sql = "WITH pracovnici_obdobi AS ( " +
                "SELECT datum_prvni AS datum, os_cislo, prijmeni, jmeno, kmen_str FROM pracovnici, par_mzdy UNION SELECT datum, os_cislo, prijmeni, jmeno, kmen_str FROM prac_zal )" +    
                "SELECT o.id, z.prijmeni, z.jmeno, " +
                "z.os_cislo, o.cislo_pom, o.id_cis_ukoly, u.popis, o.termin, o.kc_odm, " +
                "v.kc_castka, o.kc_vyplaceni, o.kc_posledni, " +
                "o.obd_vyplaceni AS obd_plan, o.zadal, v.obd_vyplaceni, u.por_prostredky, " +
                "u.skup_str AS skup_str_ukol, u.kc_odm AS kc_odm_ukol, u.ind_cilodm, s.skup_str, " +
                "z.kmen_str, p.prac_kateg, s.nazev AS str_nazev, v.obd_vyplaceni " +
                "FROM ku_ukoly_ciselnik u " +
                "INNER JOIN odmeny_ku_ukoly o ON u.id = o.id_cis_ukoly " +
                "LEFT OUTER JOIN ku_odmeny_vypl v ON o.id = v.id_odm " +
                "INNER JOIN pracovnici_obdobi z ON o.os_cislo = z.os_cislo AND z.datum = v.obd_vyplaceni " +
                "INNER JOIN prac_pom p ON o.os_cislo = p.os_cislo AND o.cislo_pom = p.cislo_pom " +
                "INNER JOIN stred s ON z.kmen_str = s.str " +
                "WHERE p.prac_kateg <> 5 AND p.prac_kateg <> 11 AND p.prac_kateg <> 3 AND p.prac_kateg <> 4 AND p.prac_kateg <> 10 ";
            sql += String.IsNullOrEmpty(rok) ? "" : "AND u.por_prostredky LIKE " + SqlPrikaz.ValueToString("%" + rok + "%") + " ";

            // This half has no period join, so it can return assignments whose payout row is
            // missing; the closing condition below keeps only those, and the ORDER BY applies to
            // the whole UNION.
            sql += "UNION SELECT o.id, z.prijmeni, z.jmeno, " +
                "z.os_cislo, o.cislo_pom, o.id_cis_ukoly, u.popis, o.termin, o.kc_odm, " +
                "v.kc_castka, o.kc_vyplaceni, o.kc_posledni, " +
                "o.obd_vyplaceni AS obd_plan, o.zadal, v.obd_vyplaceni, u.por_prostredky, " +
                "u.skup_str AS skup_str_ukol, u.kc_odm AS kc_odm_ukol, u.ind_cilodm, s.skup_str, " +
                "z.kmen_str, p.prac_kateg, s.nazev AS str_nazev, v.obd_vyplaceni " +
                "FROM ku_ukoly_ciselnik u " +
                "INNER JOIN odmeny_ku_ukoly o ON u.id = o.id_cis_ukoly " +
                "LEFT OUTER JOIN ku_odmeny_vypl v ON o.id = v.id_odm " +
                "INNER JOIN pracovnici z ON o.os_cislo = z.os_cislo " +
                "INNER JOIN prac_pom p ON o.os_cislo = p.os_cislo AND o.cislo_pom = p.cislo_pom " +
                "INNER JOIN stred s ON z.kmen_str = s.str " +
                "WHERE p.prac_kateg <> 5 AND p.prac_kateg <> 11 AND p.prac_kateg <> 3 AND p.prac_kateg <> 4 AND p.prac_kateg <> 10 ";
            sql += String.IsNullOrEmpty(rok) ? "" : "AND u.por_prostredky LIKE " + SqlPrikaz.ValueToString("%" + rok + "%") + " ";
            sql += "AND v.obd_vyplaceni IS NULL ORDER BY s.skup_str, z.kmen_str, z.prijmeni, o.id";
            #endregion
            
            #region vlozeni sloupců
            data.Columns.Add("odbor", typeof(Int32));
            data.Columns.Add("oddeleni", typeof(String));
            data.Columns.Add("oddeleni_nazev", typeof(String));
            data.Columns.Add("prac_kateg", typeof(Int16));
            
            data.Columns.Add("os_cislo", typeof(Decimal));
            data.Columns.Add("zamestnanec", typeof(String));
            data.Columns.Add("cislo_pom", typeof(Int16));
            data.Columns.Add("por_prostredky", typeof(Int32));
            data.Columns.Add("rok", typeof(String));
            data.Columns.Add("id_cis_ukoly", typeof(Int32));
            data.Columns.Add("typ_odmeny", typeof(String));
            data.Columns.Add("nazev", typeof(String));
            data.Columns.Add("termin", typeof(DateTime));
            data.Columns.Add("obdobi", typeof(DateTime));
            data.Columns.Add("obdobi_plan", typeof(DateTime));
            data.Columns.Add("nasmlouvano", typeof(Decimal));
            data.Columns.Add("vyplaceno", typeof(Decimal));
            data.Columns.Add("zbyva", typeof(Decimal));
            data.Columns.Add("navrzeno", typeof(Decimal));
            data.Columns.Add("zadal", typeof(String));
            #endregion

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                // Tracks the previous assignment id so that an assignment with several payouts in
                // a row shows its agreed, remaining and proposed amounts only on its first row
                // while each row shows its own paid amount.
                Int32 prev = 0;
                while (reader.Read())
                {
                    Decimal os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    Int16 cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom", -1);
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        DataRow row = data.NewRow();

                        Int32 id = GetNullOrData.GetInt32(reader, "id", 0);

                        row["os_cislo"] = os_cislo;
                        String jmeno = GetNullOrData.GetString(reader, "jmeno", "", true);
                        String prijmeni = GetNullOrData.GetString(reader, "prijmeni", "", true);
                        row["zamestnanec"] = prijmeni + " " + jmeno;
                        row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, "cislo_pom");
                        row["id_cis_ukoly"] = GetNullOrData.GetDbInt32(reader, "id_cis_ukoly");
                        row["nazev"] = GetNullOrData.GetDbString(reader, "popis", true);
                        row["termin"] = GetNullOrData.GetDbDateTime(reader, "termin");
                        row["obdobi"] = GetNullOrData.GetDbDateTime(reader, "obd_vyplaceni"); 
                        row["obdobi_plan"] = GetNullOrData.GetDbDateTime(reader, "obd_plan");
                        row["typ_odmeny"] = (GetNullOrData.GetInt32(reader, "ind_cilodm", 0) == 1 ? "Cílová" : "Mimořádná");
                        
                        row["vyplaceno"] = GetNullOrData.GetDbDecimal(reader, "kc_castka"); 
                        
                        if (id != prev) {
                            prev = id;
                            Decimal vyplaceno = GetNullOrData.GetDecimal(reader, "kc_vyplaceni", 0);
                            Decimal nasmlouvano = GetNullOrData.GetDecimal(reader, "kc_odm", 0);
                            row["nasmlouvano"] = nasmlouvano;
                            // Remaining amount ignores the current proposal: agreed 8000 with 3000
                            // paid shows 5000 here whatever kc_posledni holds.
                            row["zbyva"] = nasmlouvano - vyplaceno;
                            row["navrzeno"] = GetNullOrData.GetDbDecimal(reader, "kc_posledni"); 
                        }

                        row["zadal"] = GetNullOrData.GetDbString(reader, "zadal", true);
                        Int32 ll_cil = GetNullOrData.GetInt32(reader, "por_prostredky", 0);
                        row["por_prostredky"] = ll_cil;
                        // The year is the first four digits of the block number, so 1234005 gives
                        // "1234".
                        row["rok"] = ll_cil.ToString().Substring(0, 4);
                        
                        row["odbor"] = GetNullOrData.GetDbInt32(reader, "skup_str");
                        row["oddeleni"] = GetNullOrData.GetDbString(reader, "kmen_str", true);
                        row["oddeleni_nazev"] = GetNullOrData.GetDbString(reader, "str_nazev", true);
                        row["prac_kateg"] = GetNullOrData.GetDbInt16(reader, "prac_kateg");
                        
                        data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Builds the year picker: a first "all" row with a null value, then each distinct
        /// four-digit prefix of the block numbers once, in ascending block order.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable CiselnikRoku()
        {
            DataTable data = new DataTable("Roky");
            String sql = "SELECT DISTINCT por_prostredky FROM ku_ukoly_prostr ORDER BY por_prostredky";
            
            data.Columns.Add("value", typeof(Int32));
            data.Columns.Add("text", typeof(String));
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                DataRow rootRow = data.NewRow();
                rootRow["value"] = DBNull.Value;
                rootRow["text"] = ReadGlobalResource.ZmenaTextu("[%Všechny%]");
                data.Rows.Add(rootRow);
                Hashtable distinct = new Hashtable();
                while (reader.Read())
                {
                    DataRow row = data.NewRow();
                    Int32 val = GetNullOrData.GetInt32(reader, "por_prostredky", 0);
                    // Zero stands for a NULL block number through the reader default and is
                    // skipped.
                    if (val != 0)
                    {
                        String ls_por_pr = val.ToString().Substring(0,4);
                        if (!distinct.ContainsKey(ls_por_pr))
                        {

                            // The prefix string is converted to the Int32 value column when
                            // assigned, while the same text goes to the text column.
                            row["value"] = ls_por_pr;
                            row["text"] = ls_por_pr;
                            distinct.Add(ls_por_pr, ls_por_pr);
                            data.Rows.Add(row);
                        }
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
            return data;
        }

        /// <summary>
        /// Lists one employee's proposals for the current period, with approval date and block, for
        /// the proposal form. Every role other than Administrator is forced to the "odmeny"
        /// variant, and only Administrator can filter by block. Zamestnanec also loses the block
        /// excluded in SestNavrhSum, so both views agree.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable NavrhNaOdmeny(Decimal os_cislo, Int16? cislo_pom, Boolean? cilove, Int32? prostredky, String varianta)
        {
            String sql = "SELECT c.popis, c.cil_1, c.cil_2, c.dat_term, o.kc_posledni, o.dat_schvaleni, o.id, c.por_prostredky FROM odmeny_ku_ukoly o, ku_ukoly_ciselnik c WHERE o.id_cis_ukoly = c.id " +
                "AND o.obd_vyplaceni = " + SqlPrikaz.DateTimeToString(Globals.AktObdobi);

            if (cilove != null)
            {

                if ((Boolean)cilove)
                    sql += " AND c.ind_cilodm = 1";
                else
                    sql += " AND ( c.ind_cilodm <> 1 OR c.ind_cilodm IS NULL )";
            }
            sql += " AND o.kc_posledni <> 0 AND o.kc_posledni IS NOT NULL AND o.os_cislo = " + SqlPrikaz.ValueToString(os_cislo);
            if (cislo_pom != null)
            {
                sql += " AND o.cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom);
            }

            UkolyOdmeny2 t_ukol_odmena = new UkolyOdmeny2();
            UkolyOdmeny2.OsobaInfo oInfo = t_ukol_odmena.GetOsobaInfo();
            if(oInfo.TypOsoby == UkolyOdmeny2.TypyOsob.Administrator)
            {
                if (prostredky != null)
                {
                    sql += " AND c.por_prostredky = " + prostredky.Value.ToString();
                }
            }
            else
            {
                varianta = "odmeny";
            }
            if (oInfo.TypOsoby == UkolyOdmeny2.TypyOsob.Zamestnanec)
            {
                sql += " AND c.por_prostredky <> " + (Globals.AktObdobi.Year * 1000 + 2).ToString(); // se sestava nezobrazuj ukoly do projektu sablon
            }

            if(varianta != null) {
                if(varianta=="odchod_duchod")
                {
                    sql+=" AND LOWER(c.popis) like '%odchod do důchodu%'";
                }
                else if(varianta=="jubileum_50")
                {
                    sql+=" AND LOWER(c.popis) like '%jubileum 50%'";
                }
                else if(varianta=="odmeny")
                {
                    sql+=" AND LOWER(c.popis) not like '%odchod do důchodu%' AND LOWER(c.popis) not like '%jubileum 50%'";
                }
            }
            

            DataTable data = new DataTable("ZadavaciList");
            data.Columns.Add("popis", typeof(String));
            data.Columns.Add("ukazatel", typeof(String));
            data.Columns.Add("meritko", typeof(String));
            data.Columns.Add("termin", typeof(DateTime));
            data.Columns.Add("kc_posledni", typeof(Decimal));
            data.Columns.Add("poradi", typeof(Int32));
            data.Columns.Add("schvaleno", typeof(DateTime));
            data.Columns.Add("id", typeof(Int32));
            data.Columns.Add("prostredky", typeof(Int32));
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);

                // Numbering follows reader order as in ZadavaciList.
                Int32 index = 1;
                while (reader.Read())
                {
                    DataRow row = data.NewRow();
                    row["popis"] = GetNullOrData.GetDbString(reader, "popis", true);
                    row["ukazatel"] = GetNullOrData.GetDbString(reader, "cil_1", true);
                    row["meritko"] = GetNullOrData.GetDbString(reader, "cil_2", true);
                    row["termin"] = GetNullOrData.GetDbDateTime(reader, "dat_term");
                    row["kc_posledni"] = GetNullOrData.GetDbDecimal(reader, "kc_posledni");
                    row["schvaleno"] = GetNullOrData.GetDbDateTime(reader, "dat_schvaleni");
                    row["id"] = GetNullOrData.GetDbInt32(reader, "id");
                    row["prostredky"] = GetNullOrData.GetDbInt32(reader, "por_prostredky");
                                       
                    row["poradi"] = index;
                    index++;
                    data.Rows.Add(row);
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
            return data;
        }
        #endregion

        #region Zustatky na odboru a ukolu
        /// <summary>
        /// Vypocet multi-zustatku
        /// </summary>
        /// <param name="al_por">Poradove cislo projektu</param>
        /// <param name="al_odb">Odbor</param>
        /// <param name="as_odd">Oddeleni</param>
        /// <param name="prostr">Tabulka obsahujici hodnoty prideleni</param>
        /// <param name="uk">Tabulka obsahujici hodnoty odmen</param>
        /// <param name="ll_prid">Celkove prideleno</param>
        /// <param name="ll_cerp">Celkove vyplaceno</param>
        public static Decimal Zustatek(Int32 al_por, Int32? al_odb, String as_odd, DataTable prostr, DataTable uk, out Decimal ll_prid, out Decimal ll_cerp)
        {
            if (prostr == null)
                prostr = UkolyOdmeny.prostredky();

            Decimal retval;

            // Null department or section values become IS NULL tests so that Compute can match
            // rows that leave them empty.
            String odb_cond = (al_odb == null ? "skup_str IS NULL" : "skup_str = " + SqlPrikaz.ValueToString(al_odb));
            String odd_cond = (as_odd == null ? "kmen_str IS NULL" : "kmen_str = " + SqlPrikaz.ValueToString(as_odd));

            // Department level: limits for the department, plus rows with skup_str -1 that count
            // toward every department, without a section, minus the same rows given to sections.
            // With 100000 for the department and 30000 handed to sections, ll_prid is 70000.
            if (String.IsNullOrEmpty(as_odd))
            {
                object obj_prid1 = prostr.Compute("Sum(limit_kc)", "por_prostredky = " + al_por.ToString() + " AND ( " + odb_cond + " OR skup_str = -1 ) AND kmen_str IS NULL");
                retval = (obj_prid1 == System.DBNull.Value ? 0 : (Decimal)obj_prid1);
                object obj_prid2 = prostr.Compute("Sum(limit_kc)", "por_prostredky = " + al_por.ToString() + " AND ( " + odb_cond + " OR skup_str = -1 ) AND kmen_str IS NOT NULL");
                Decimal prid2 = (obj_prid2 == System.DBNull.Value ? 0 : (Decimal)obj_prid2);
                ll_prid = retval - prid2;
            }
            else
            {
                // Section level takes only limits for that exact department and section.
                object obj_prid = prostr.Compute("Sum(limit_kc)", "por_prostredky = " + al_por.ToString() + " AND " + odb_cond + " AND " + odd_cond);
                ll_prid = (obj_prid == System.DBNull.Value ? 0 : (Decimal)obj_prid);
            }
            if (uk == null)
                uk = UkolyOdmeny.ukoly();

            // Committed is the sum of task rewards for the same block, department and section,
            // leaving out tasks flagged ind_neschv; 70000 allocated and 20000 committed return
            // 50000.
            object obj_cerp = uk.Compute("Sum(kc_odm)", "por_prostredky = " + al_por.ToString() + " AND " + odb_cond + " AND " + odd_cond + " AND (ind_neschv IS NULL OR ind_neschv = 0)");
            ll_cerp = (obj_cerp == System.DBNull.Value ? 0 : (Decimal)obj_cerp);
            return ll_prid - ll_cerp;
        }

        /// <summary>
        /// Balances of one task from all its assignments: k_prideleno sums the proposals,
        /// k_vyplaceno the payments. The cilovy branch (CiselnikUkolu passes ind_castec) splits
        /// what is left to assign from what the agreed amounts still owe; the other branch returns
        /// the same unspent amount for both.
        /// </summary>
        public static Decimal ZustatekNaUkolu(Int32 id_ukolu, Decimal p_odmena, Boolean cilovy, DataTable p_odmeny, out Decimal k_vyplaceni)
        {
            Decimal k_rozdeleni = 0, k_odmena = 0, k_prideleno = 0, k_vyplaceno = 0;
            k_vyplaceni = 0;
            if (p_odmeny == null)
            {
                p_odmeny = UkolyOdmeny.odmeny();
            }
            // Prideleno
            object obj_prid = p_odmeny.Compute("Sum(kc_posledni)", "id_cis_ukoly = " + id_ukolu.ToString());
            k_prideleno = (obj_prid == System.DBNull.Value ? 0 : (Decimal)obj_prid); // Celkem prideleno
            object obj_vyp = p_odmeny.Compute("Sum(kc_vyplaceni)", "id_cis_ukoly = " + id_ukolu.ToString());
            k_vyplaceno = (obj_vyp == System.DBNull.Value ? 0 : (Decimal)obj_vyp); // Celkem vyplaceno
            if (cilovy)
            {
                // vypocitat prideleno z cilovych odmen
                object obj_odm = p_odmeny.Compute("Sum(kc_odm)", "id_cis_ukoly = " + id_ukolu.ToString());
                k_odmena = (obj_odm == System.DBNull.Value ? 0 : (Decimal)obj_odm);
                // Example task of 10000 with agreed 4000 and 3000, proposals 1000 and payments
                // 2000: the cilovy branch gives k_rozdeleni 3000 and k_vyplaceni 7000 - 3000 =
                // 4000.
                k_rozdeleni = p_odmena - k_odmena;
                k_vyplaceni = k_odmena - (k_prideleno + k_vyplaceno);
            }
            else
            {
                // With the same numbers this branch gives 10000 - 3000 = 7000 for both values.
                k_rozdeleni = p_odmena - (k_prideleno + k_vyplaceno); 
                k_vyplaceni = p_odmena - (k_prideleno + k_vyplaceno); 
            }
            return k_rozdeleni;
        }

        /// <summary>
        /// Total agreed across a task's assignments, with 0 when the SUM is null.
        /// </summary>
        public static Decimal PridelenoZUkolu(Int32 id_ukolu)
        {
            return SqlPrikaz.ExecuteScalarDecimal("SELECT SUM(kc_odm) FROM odmeny_ku_ukoly WHERE id_cis_ukoly = " + id_ukolu.ToString(), 0);
        }

        #region Data transfer
        /// <summary>
        /// Provede data transfer ze serveru
        /// </summary>
        private static DataTable prostredky()
        {
            String sql = "SELECT limit_kc, por_prostredky, skup_str, kmen_str FROM ku_ukoly_prostr " +
                "WHERE ( plati_od <= " + SqlPrikaz.ValueToString(Globals.AktObdobi) + " OR plati_od IS NULL ) AND " +
                "( plati_do >= " + SqlPrikaz.ValueToString(Globals.AktObdobi) + " OR plati_do IS NULL )";

            DataTable data = new DataTable("ukoly_prostr");
            data.Columns.Add("limit_kc", typeof(Decimal));
            data.Columns.Add("por_prostredky", typeof(Int32));
            data.Columns.Add("skup_str", typeof(Int32));
            data.Columns.Add("kmen_str", typeof(String));

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    DataRow row = data.NewRow();
                    row["limit_kc"] = GetNullOrData.GetDbDecimal(reader, "limit_kc");
                    row["por_prostredky"] = GetNullOrData.GetDbInt32(reader, "por_prostredky");
                    row["skup_str"] = GetNullOrData.GetDbInt32(reader, "skup_str");
                    row["kmen_str"] = GetNullOrData.GetDbString(reader, "kmen_str");
                    data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Every task reward with its block, department, section and ind_neschv flag, unfiltered by
        /// period; Zustatek sums kc_odm from it.
        /// </summary>
        private static DataTable ukoly()
        {
            String sql = "SELECT u.kc_odm, u.por_prostredky, u.skup_str, u.kmen_str, u.ind_neschv FROM ku_ukoly_ciselnik u";

            DataTable data = new DataTable("ukoly_prostr");
            data.Columns.Add("kc_odm", typeof(Decimal));
            data.Columns.Add("por_prostredky", typeof(Int32));
            data.Columns.Add("skup_str", typeof(Int32));
            data.Columns.Add("kmen_str", typeof(String));
            data.Columns.Add("ind_neschv", typeof(Int32));

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    DataRow row = data.NewRow();
                    row["kc_odm"] = GetNullOrData.GetDbDecimal(reader, "kc_odm");
                    row["por_prostredky"] = GetNullOrData.GetDbInt32(reader, "por_prostredky");
                    row["skup_str"] = GetNullOrData.GetDbInt32(reader, "skup_str");
                    row["kmen_str"] = GetNullOrData.GetDbString(reader, "kmen_str");
                    row["ind_neschv"] = GetNullOrData.GetDbInt32(reader, "ind_neschv");
                    data.Rows.Add(row);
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
            return data;
        }

        /// <summary>
        /// Every assignment's amounts by task id, the input ZustatekNaUkolu sums per task.
        /// </summary>
        private static DataTable odmeny()
        {
            String sql = "SELECT o.id_cis_ukoly, u.ind_cilodm, o.kc_odm, o.kc_vyplaceni, o.kc_posledni FROM odmeny_ku_ukoly o, ku_ukoly_ciselnik u WHERE o.id_cis_ukoly = u.id";

            DataTable data = new DataTable("odmeny");
            data.Columns.Add("id_cis_ukoly", typeof(Int32));
            data.Columns.Add("kc_odm", typeof(Decimal));
            data.Columns.Add("kc_vyplaceni", typeof(Decimal));
            data.Columns.Add("kc_posledni", typeof(Decimal));

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql);
                while (reader.Read())
                {
                    DataRow row = data.NewRow();
                    row["id_cis_ukoly"] = GetNullOrData.GetDbInt32(reader, "id_cis_ukoly");
                    row["kc_odm"] = GetNullOrData.GetDbDecimal(reader, "kc_odm");
                    row["kc_vyplaceni"] = GetNullOrData.GetDbDecimal(reader, "kc_vyplaceni");
                    row["kc_posledni"] = GetNullOrData.GetDbDecimal(reader, "kc_posledni");
                    data.Rows.Add(row);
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
            return data;
        }
        #endregion
        #endregion
    }
}
