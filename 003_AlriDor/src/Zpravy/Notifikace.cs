using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using CommonData = AlriDor.Data;
using CommonFunkce = AlriDor.Funkce;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// List notifikací.
    /// </summary>
    [DataObject]
    public class Notifikace
    {
        private List<Notif> _list;

        /// <summary>
        /// Shared by every caller in the process and never expires. Entries leave only through
        /// ClearBuff. Keys are built in OrgJednotky, and the cached DataTable instance itself is
        /// handed out, so a change a caller makes to it is seen by every later caller.
        /// </summary>
        private static System.Collections.Hashtable zalOrgJedn = new System.Collections.Hashtable();

        /// <summary>
        /// Konstruktor, který nadefinuje list notifikací.
        /// V parametrech požadavek na rozpad notifikací.
        /// </summary>
        /// <param name="p_id">Požadovaná notifikace. Null pokud není třeba vybírat podle ID.</param>
        /// <param name="p_typy">Požadované typy notifikací, ve formátu 10, 11, 20.</param>
        /// <param name="p_datum_cas_spusteni">Datum a čas označující kdy se má notifikace spustit ve formátu >= '2008-12-31 231315'.
        /// Podporuje operátory < <=, =, >=, >. To por porovnávání intervalů a k placeholderům jako < Now nebo = Now.</param>
        /// <param name="p_datum">Datum dne do kterého až od kterého může notifikaci spustit. Datum ignorujte pro takto omezený rozpad.</param>
        /// <param name="p_cas">Čas dne do kterého až od kterého může notifikaci spustit. Formát hh:mm (requested), ale může to být i s vteřinami. Null pokud není třeba rozpadat.</param>
        /// <param name="p_svatky">Požadovaný 0 nebo 1 prop svatky.</param>
        /// <param name="p_storno">Požadovaný 0 nebo 1 pro stornované.</param>
        /// <param name="p_aktivni">Požadovaný 0 nebo 1 pro aktivní.</param>
        /// <param name="p_vcetne_tela">True pokud zahrnout do rozpadu zprávy na konkrétní notifikace tělo zprávy jako string.</param>
        /// <param name="p_vcetne_adr">True pokud zahrnout do rozpadu notifikací i informace o adresátech.</param>
        /// <returns>Vrací pole notifikací s podporou databindingu. Metoda NotifTable vrací pole ve formě DataTable.</returns>
        public Notifikace(int? p_id, string p_typy, string p_datum_cas_spusteni, DateTime? p_datum, string p_cas, Int16? p_svatky,
            string p_typy_zpr, Int16? p_storno, Int16? p_aktivni, bool p_vcetne_tela, bool p_vcetne_adr)
        {
            // Only the filters are passed on: p_typy_zpr does not reach the query.
            _list = _selectNotifToList(p_id, p_typy, p_datum_cas_spusteni, p_datum, p_cas, p_svatky, p_storno, p_aktivni, p_vcetne_tela, p_vcetne_adr);
        }

        /// <summary>
        /// Vrací strukturu s parametry notifikace.
        /// </summary>
        /// <param name="id">Požadované id notifikace.</param>
        /// <returns>Vrací instanci objektu Notif a případně Null.</returns>
        public static Notif GetNotif(int id)
        {
            // Loads body and addresses too. With those joins a notification with several
            // recipients spans several reader rows, which _selectNotifToList folds back into one
            // Notif.
            List<Notif> list = NotifList(id, null, null, null, null, null, null, null, null, true, true);
            if (list.Count > 0)
            {
                // An id matches at most one zpr_notif row, so the first element is the whole
                // answer.
                return list[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Statická metoda, která vrací list notifikací.
        /// V parametrech požadavek na rozpad notifikací.
        /// </summary>
        /// <param name="p_id">Požadovaná notifikace. Null pokud není třeba vybírat podle ID.</param>
        /// <param name="p_typy">Požadované typy notifikací, ve formátu 10, 11, 20.</param>
        /// <param name="p_datum_cas_spusteni">Datum a čas označující kdy se má notifikace spustit ve formátu >= '2008-12-31 231315'.
        /// Podporuje operátory < <=, =, >=, >. To por porovnávání intervalů a k placeholderům jako < Now nebo = Now.</param>
        /// <param name="p_datum">Datum dne do kterého až od kterého může notifikaci spustit. Datum ignorujte pro takto omezený rozpad.</param>
        /// <param name="p_cas">Čas dne do kterého až od kterého může notifikaci spustit. Formát hh:mm (requested), ale může to být i s vteřinami. Null pokud není třeba rozpadat.</param>
        /// <param name="p_svatky">Požadovaný 0 nebo 1 prop svatky.</param>
        /// <param name="p_storno">Požadovaný 0 nebo 1 pro stornované.</param>
        /// <param name="p_aktivni">Požadovaný 0 nebo 1 pro aktivní.</param>
        /// <param name="p_vcetne_tela">True pokud zahrnout do rozpadu zprávy na konkrétní notifikace tělo zprávy jako string.</param>
        /// <param name="p_vcetne_adr">True pokud zahrnout do rozpadu notifikací i informace o adresátech.</param>
        /// <returns>Vrací pole notifikací s podporou databindingu. Metoda NotifTable vrací pole ve formě DataTable.</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<Notif> NotifList(int? p_id, string p_typy, string p_datum_cas_spusteni, DateTime? p_datum, string p_cas, Int16? p_svatky,
            string p_typy_zpr, Int16? p_storno, Int16? p_aktivni, bool p_vcetne_tela, bool p_vcetne_adr)
        {
            Notifikace not = new Notifikace(p_id, p_typy, p_datum_cas_spusteni, p_datum, p_cas, p_svatky, p_typy_zpr, p_storno, p_aktivni, p_vcetne_tela, p_vcetne_adr);
            // Returns the constructed instance's list itself, not a copy.
            return not.ListNotifikaci;
        }

        /// <summary>
        /// Statická metoda, která vrací list notifikací.
        /// V parametrech požadavek na rozpad notifikací.
        /// </summary>
        /// <param name="p_id">Požadovaná notifikace. Null pokud není třeba vybírat podle ID.</param>
        /// <param name="p_typy">Požadované typy notifikací, ve formátu 10, 11, 20.</param>
        /// <param name="p_datum_cas_spusteni">Datum a čas označující kdy se má notifikace spustit ve formátu >= '2008-12-31 231315'.
        /// Podporuje operátory < <=, =, >=, >. To por porovnávání intervalů a k placeholderům jako < Now nebo = Now.</param>
        /// <param name="p_datum">Datum dne do kterého až od kterého může notifikaci spustit. Datum ignorujte pro takto omezený rozpad.</param>
        /// <param name="p_cas">Čas dne do kterého až od kterého může notifikaci spustit. Formát hh:mm (requested), ale může to být i s vteřinami. Null pokud není třeba rozpadat.</param>
        /// <param name="p_svatky">Požadovaný 0 nebo 1 prop svatky.</param>
        /// <param name="p_storno">Požadovaný 0 nebo 1 pro stornované.</param>
        /// <param name="p_aktivni">Požadovaný 0 nebo 1 pro aktivní.</param>
        /// <param name="p_vcetne_tela">True pokud zahrnout do rozpadu zprávy na konkrétní notifikace tělo zprávy jako string.</param>
        /// <param name="p_vcetne_adr">True pokud zahrnout do rozpadu notifikací i informace o adresátech.</param>
        /// <returns>Vrací pole notifikací s podporou databindingu. Metoda NotifTable vrací pole ve formě DataTable.</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable NotifTable(int? p_id, string p_typy, string p_datum_cas_spusteni, DateTime? p_datum, string p_cas, Int16? p_svatky,
            string p_typy_zpr, Int16? p_storno, Int16? p_aktivni, bool p_vcetne_tela, bool p_vcetne_adr)
        {
            // The rows come from Notif.AddToDataRow, so the table has exactly the columns
            // AddSloupce adds.
            DataTable tabulka = new DataTable("zpravy");
            Notifikace not = new Notifikace(p_id, p_typy, p_datum_cas_spusteni, p_datum, p_cas, p_svatky, p_typy_zpr, p_storno, p_aktivni, p_vcetne_tela, p_vcetne_adr);
            AddSloupce(ref tabulka);
            foreach (Notif n in not.ListNotifikaci)
            {
                // Each notification adds its own row(s). The table has to be passed already shaped
                // by AddSloupce.
                n.AddToDataRow(ref tabulka);
            }
            return tabulka;
        }

        /// <summary>
        /// Vrací seznam pracovníků nebo pracovišť podle typu organizační jednotky. Výsledek se ukládá do vyrovnávací paměti.
        /// </summary>
        /// <param name="typ_oj">1-pracovník, 2-pracoviště</param>
        /// <param name="oj">Null význam je ignorován.</param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable OrgJednotky(Int16 typ_oj, decimal? oj)
        {
            // Example: typ_oj 1 with no oj gives "org_jedn_1_null"; typ_oj 2 with oj 15 gives
            // "org_jedn_2_15". Today's date is not in the key, so a cached list keeps the date
            // filter of the day it was loaded until ClearBuff runs.
            string klic = "org_jedn_" + typ_oj + "_" + (oj == null ? "null" : oj.ToString());
            DataTable buff = (DataTable)zalOrgJedn[klic];
            // A hit skips the database entirely and returns the same instance that was stored.
            if (buff != null) { return buff; }
            
            // Both columns are strings, so Id for a workplace is stored as its text form.
            DataTable table = new DataTable();
            table.Columns.Add("Title", typeof(string));
            table.Columns.Add("Id", typeof(string));

            string sql = "";
            switch (typ_oj)
            {
                case 1:
                    // Employees are filtered by exit date against today's date. No exit date
                    // counts as a match.
                    sql = "SELECT os_cislo, prijmeni, jmeno FROM pracovnici WHERE ( datum_vystupu <= " + CommonData.SqlPrikaz.ValueToString(DateTime.Now.Date) + ""
                        + " OR datum_vystupu IS NULL ) ";
                    if (oj != null)
                    {
                        // oj narrows the list to a single personal number.
                        sql += "AND os_cislo = " + CommonData.SqlPrikaz.ValueToString(oj);
                    }
                    break;
                case 2:
                    // Workplaces are filtered by their validity dates against today. A null bound
                    // counts as a match.
                    sql = "SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE ( datum_od >= " + CommonData.SqlPrikaz.ValueToString(DateTime.Now.Date) + ""
                        + " OR datum_od IS NULL ) AND ( datum_do <= " + CommonData.SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR datum_do IS NULL ) ";
                    if (oj != null)
                    {
                        // The workplace id is compared as an int, so any decimal part of oj is cut
                        // off before the comparison, for example 15.7 becomes 15.
                        sql += "AND id_pracmist = " + CommonData.SqlPrikaz.ValueToString((int)oj.Value);
                    }
                    break;
                default:
                    // An unknown type gets an empty two-column table. It is not cached, so each
                    // such call builds a new one.
                    return table;
            }

            System.Data.IDataReader reader = null;
            try
            {
                // The reader is closed in the finally block even when reading a row throws.
                reader = CommonData.SqlPrikaz.ExecuteReader(sql, null);
                while (reader.Read())
                {
                    DataRow newRow = table.NewRow();
                    switch (typ_oj)
                    {
                        case 1:
                            newRow["Id"] = CommonData.GetNullOrData.GetDecimal(reader, "os_cislo", 0).ToString();
                            // Title becomes "number first-name surname", for example "1234 Jan
                            // Novak"; a missing name part leaves an empty gap.
                            newRow["Title"] = newRow["Id"]?.ToString() + " " + CommonData.GetNullOrData.GetString(reader, "jmeno", "", true) + " " + CommonData.GetNullOrData.GetString(reader, "prijmeni", "", true);
                            break;
                        case 2:
                            newRow["Id"] = CommonData.GetNullOrData.GetInt32(reader, "id_pracmist", 0);
                            // Title becomes "code name" of the workplace.
                            newRow["Title"] = CommonData.GetNullOrData.GetString(reader, "cis_pracmist", "", true) + " " + CommonData.GetNullOrData.GetString(reader, "naz_pracmist", "", true);
                            break;
                    }
                    table.Rows.Add(newRow);
                }
            }
            finally
            {
                if (reader != null) { reader.Close();reader.Dispose(); }
            }
            // The table is cached only after every row was read. A failed read leaves nothing in
            // the cache, so the next call queries again.
            zalOrgJedn[klic] = table;
            return table;
        }

        public static void ClearBuff()
        {
            // Drops every cached employee and workplace list. The next OrgJednotky call for each
            // key reloads from the database.
            zalOrgJedn.Clear();
        }

        /// <summary>
        /// Předem připraví sloupce do tabulky, kterou ještě nebude vytvořena. PŘIPADNÁ ZMĚNA TOHOTO MUSÍ BÝT PROVEDENA I V NOTIF.ADDTODATAROW !
        /// </summary>
        /// <param name="table">Reference prázdné tabulky.</param>
        public static void AddSloupce(ref DataTable table)
        {
            // Any existing columns are removed first, so a table passed in twice ends up with one
            // set of columns.
            table.Columns.Clear();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("typ", typeof(Int16));
            table.Columns.Add("nazev", typeof(string));
            table.Columns.Add("nazev_typu", typeof(string));

            table.Columns.Add("typ_podminky", typeof(Int16));
            table.Columns.Add("spustit", typeof(DateTime));
            table.Columns.Add("perioda", typeof(Int16));
            table.Columns.Add("perioda_typ", typeof(Int16));
            table.Columns.Add("svatky", typeof(Int16));

            table.Columns.Add("sql_prikaz", typeof(string));
            table.Columns.Add("sql_blob", typeof(int));
            table.Columns.Add("sql_typ", typeof(Int16));

            table.Columns.Add("predmet", typeof(string));
            table.Columns.Add("telo", typeof(string));
            table.Columns.Add("telo_blob", typeof(int));

            table.Columns.Add("datum_od", typeof(DateTime));
            table.Columns.Add("datum_do", typeof(DateTime));
            table.Columns.Add("cas_od", typeof(DateTime));
            table.Columns.Add("cas_do", typeof(DateTime));

            table.Columns.Add("grupa", typeof(Int16));
            table.Columns.Add("priorita", typeof(Int16));
            table.Columns.Add("storno", typeof(Int16));
            table.Columns.Add("aktivni", typeof(Int16));

            table.Columns.Add("typ_adr", typeof(Int16));
            table.Columns.Add("oj_typ", typeof(Int16));
            table.Columns.Add("oj", typeof(string));
            table.Columns.Add("sql_adr", typeof(string));
            table.Columns.Add("vztah", typeof(Int16));
            table.Columns.Add("cil", typeof(Int16));
            table.Columns.Add("adresa", typeof(string));
        }

        /// <summary>
        /// Storno aktuální notifikace.
        /// </summary>
        /// <param name="id">ID notifikace.</param>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int id)
        {
            // Cancelling only sets storno = 1: the row and its recipients stay. The listing shows
            // such rows again unless p_storno filters them out.
            CommonData.SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET storno = 1 WHERE id = " + id, false, null);
        }

        /// <summary>
        /// Storno aktuální notifikace.
        /// </summary>
        /// <param name="where_id_in">WHERE klauzule pro kritérium 'id IN ()'.</param>
        public static void Delete(string where_id_in)
        {
            List<string> ids = new List<string>();
            // A null or empty list splits into one empty part, which fails to parse and throws.
            foreach (string part in (where_id_in ?? "").Split(','))
            {
                int id;
                // Every part must be a whole number in invariant format, otherwise the whole call
                // throws before anything is updated. Spaces around the parts are allowed.
                if (!int.TryParse(part.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out id))
                {
                    throw new ArgumentException("Neplatný seznam ID notifikací.", "where_id_in");
                }
                ids.Add(CommonData.SqlPrikaz.ValueToString(id));
            }
            // Example: "3, 7,12" gives "id IN ( 3, 7, 12 )". All listed rows are cancelled in one
            // statement.
            CommonData.SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET storno = 1 WHERE id IN ( " + string.Join(", ", ids) + " ) ", false, null);
        }
        
        /// <summary>
        /// Statická metoda, která vloží notifikální záznam do DB.
        /// </summary>
        /// <param name="p_typ">Typ notifikace.</param>
        /// <param name="p_nazev">Název notifikace.</param>
        /// <param name="p_typ_podminky">Typ podmínky spuštění.</param>
        /// <param name="p_spustit">Kdy se má notifikace spustit.</param>
        /// <param name="p_perioda">Perioda opakování.</param>
        /// <param name="p_perioda_typ">Typ periody, berou se v úvahu pouze TypPeriody 01,02,03,04,05.</param>
        /// <param name="p_svatky">0 nebo 1, včetně svátků.</param>
        /// <param name="p_sql_prikaz">Parametry pro příkazy select.</param>
        /// <param name="p_sql_typ">Ciselnik.TypyAdresare.. 0-import ze sw, výpočtem dle rodičů, 1-statické definice.</param>
        /// <param name="p_predmet">Předmět navrhované zprávy</param>
        /// <param name="p_telo">Tělo navrhované zprávy.</param>
        /// <param name="p_datum_od">Platí k datu od pokud je not !</param>
        /// <param name="p_datum_do">Platí k datu do pokud je not !</param>
        /// <param name="p_cas_od">Platí od času</param>
        /// <param name="p_cas_do">Platí do času</param>
        /// <param name="p_grupa">Skupina.</param>
        /// <param name="p_priorita">Priorita.</param>
        /// <param name="p_storno">0 nebo 1</param>
        /// <param name="p_aktivni">0 nebo 1</param>
        /// <param name="p_os_cislo">Osobní číslo ownera</param>
        /// <returns></returns>
        public static int Insert(Int16 p_typ, string p_nazev, Int16 p_typ_podminky,
            DateTime p_spustit, Int16 p_perioda, Int16 p_perioda_typ, Int16 p_svatky,
            string p_sql_prikaz, Int16 p_sql_typ, string p_predmet, string p_telo,
            DateTime? p_datum_od, DateTime? p_datum_do, string p_cas_od, string p_cas_do,
            Int16 p_grupa, Int16 p_priorita, Int16 p_storno, Int16 p_aktivni,
            decimal? p_os_cislo, string aZdrojInfo,
            ref string errorMessage)
        {
            string logId = "OLE-InsertNotifikace";
            string logSource = "Application";
            try
            {
                // Every parameter is logged, including body and SQL text, before anything is
                // checked.
                OLENotifikace.PutToLog(string.Format("Parametry:p_typ={0}, p_nazev={1}, p_typ_podminky={2}, p_spustit={3}, p_perioda={4}, p_perioda_typ={5}, p_svatky={6}, p_sql_prikaz={7}, p_sql_typ={8}, p_predmet={9}, p_telo={10}, p_datum_od={11}, p_datum_do={12}, p_cas_od={13}, p_cas_do={14}, p_grupa={15}, p_priorita={16}, p_storno={17}, p_aktivni={18}, p_os_cislo={19}, errorMessage={20}",
                    p_typ, p_nazev, p_typ_podminky, p_spustit, p_perioda, p_perioda_typ, p_svatky, p_sql_prikaz, p_sql_typ, p_predmet, p_telo, p_datum_od, p_datum_do, p_cas_od, p_cas_do, p_grupa, p_priorita, p_storno, p_aktivni, p_os_cislo, errorMessage), logId, logSource, false, false);

                int result = -1;
                int? p_sql_id_info_blob = null;
                int? p_telo_id_info_blob = null;
                // The name is trimmed. Empty text becomes null, and the rest is cut to at most 250
                // characters.
                p_nazev = (p_nazev == null) ? null : ((p_nazev.Trim() == "") ? null : CommonFunkce.F_String.Left(p_nazev.Trim(), 250));
                p_sql_prikaz = (p_sql_prikaz == null) ? null : p_sql_prikaz.Trim();
                p_predmet = (p_predmet == null) ? null : p_predmet.Trim();
                p_telo = (p_telo == null) ? null : p_telo.Trim();
                OLENotifikace.PutToLog("Inicializace úspěšná", logId, logSource, false, false);

                // IsTime takes the value by ref, so the value written may be the form it returns,
                // not the caller's text. On failure the method returns -1 and appends to
                // errorMessage; nothing is written.
                if (!Zpravy.IsTime(ref p_cas_od))
                {
                    errorMessage += "Cas_od není v platném formátu hh:mm:ss nebo hhmmss";
                    OLENotifikace.PutToLog(errorMessage, logId, logSource, true, true);
                    return result;
                }
                if (!Zpravy.IsTime(ref p_cas_do))
                {
                    errorMessage += "Cas_do není v platném formátu hh:mm:ss nebo hhmmss";
                    OLENotifikace.PutToLog(errorMessage, logId, logSource, true, true);
                    return result;
                }

                if (!(string.IsNullOrEmpty(p_sql_prikaz)))
                {
                    OLENotifikace.PutToLog("1A1", logId, logSource, false, false);
                    // Usage code 51 marks a stored SQL text. The listing joins info_blob on that
                    // same code, so the two have to stay equal. The text is saved as UTF-8 (code
                    // page 65001).
                    CommonData.SqlPrikaz.SaveTextToInfoBlob(ref p_sql_id_info_blob, null, null, 51, null, null, p_sql_prikaz, true, 65001, 1, null, true);
                    OLENotifikace.PutToLog("1A2", logId, logSource, false, false);
                }
                else
                {
                    OLENotifikace.PutToLog("1B", logId, logSource, false, false);
                }
                if (!(string.IsNullOrEmpty(p_telo)))
                {
                    OLENotifikace.PutToLog("2A1", logId, logSource, false, false);
                    // Usage code 52 marks a message body and must match the join in
                    // _selectNotifToList.
                    CommonData.SqlPrikaz.SaveTextToInfoBlob(ref p_telo_id_info_blob, null, null, 52, null, null, p_telo, true, 65001, 1, null, true);
                    OLENotifikace.PutToLog("2A2", logId, logSource, false, false);
                }
                else
                {
                    OLENotifikace.PutToLog("2B", logId, logSource, false, false);
                }

                // The notification row stores only the blob ids in sql_prikaz and telo, not the
                // texts. {0} is left in the text for InsertWithSerial, which gets the table and
                // the id column.
                string sql = "INSERT INTO zpr_notif ( id, typ, nazev, typ_podminky, spustit, perioda, perioda_typ, svatky, datum_od, datum_do, cas_od, cas_do, sql_prikaz, sql_prikaz_typ, predmet, telo, grupa, priorita, storno, aktivni, os_cislo, zdroj_info) VALUES ( {0}, " + CommonData.SqlPrikaz.ValueToString(p_typ) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_nazev) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_typ_podminky) + ", " +
                CommonData.SqlPrikaz.ValueToString(CommonFunkce.F_DateTime.DateTimeToString17(p_spustit)) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_perioda) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_perioda_typ) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_svatky) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_datum_od) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_datum_do) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_cas_od) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_cas_do) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_sql_id_info_blob) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_sql_typ) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_predmet) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_telo_id_info_blob) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_grupa) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_priorita) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_storno) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_aktivni) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_os_cislo) + ", " +
                CommonData.SqlPrikaz.ValueToString(aZdrojInfo) + " )";
                OLENotifikace.PutToLog("Objekt sql=" + sql, logId, logSource, false, false);
                // Both blobs are already saved at this point. If the insert fails, they stay in
                // info_blob without a notification row.
                return CommonData.SqlPrikaz.InsertWithSerial(sql, "zpr_notif", "id", false, null);
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog("Výjimka=" + ex.Message, logId, logSource, true, true);
                OLENotifikace.PutToLog(ex, true);
                // The error is logged twice, as text and as an exception, before it is thrown
                // again.
                throw ex;
            }

        }

        /// <summary>
        /// Statická metoda, která vloží notifikální záznam do DB.
        /// </summary>
        /// <param name="p_typ">Typ notifikace.</param>
        /// <param name="p_nazev">Název notifikace.</param>
        /// <param name="p_typ_podminky">Typ podmínky spuštění.</param>
        /// <param name="p_spustit">Kdy se má notifikace spustit.</param>
        /// <param name="p_perioda">Perioda opakování.</param>
        /// <param name="p_perioda_typ">Typ periody, berou se v úvahu pouze TypPeriody 01,02,03,04,05.</param>
        /// <param name="p_svatky">0 nebo 1, včetně svátků.</param>
        /// <param name="p_sql_prikaz">Parametry pro příkazy select.</param>
        /// <param name="p_sql_typ">Ciselnik.TypyAdresare.. 0-import ze sw, výpočtem dle rodičů, 1-statické definice.</param>
        /// <param name="p_predmet">Předmět navrhované zprávy</param>
        /// <param name="p_telo">Tělo navrhované zprávy.</param>
        /// <param name="p_datum_od">Platí k datu od pokud je not !</param>
        /// <param name="p_datum_do">Platí k datu do pokud je not !</param>
        /// <param name="p_cas_od">Platí od času</param>
        /// <param name="p_cas_do">Platí do času</param>
        /// <param name="p_grupa">Skupina.</param>
        /// <param name="p_priorita">Priorita.</param>
        /// <param name="p_storno">0 nebo 1</param>
        /// <param name="p_aktivni">0 nebo 1</param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static int Insert(Int16 p_typ, string p_nazev, Int16 p_typ_podminky,
            DateTime p_spustit, Int16 p_perioda, Int16 p_perioda_typ, Int16 p_svatky,
            string p_sql_prikaz, Int16 p_sql_typ, string p_predmet, string p_telo,
            DateTime? p_datum_od, DateTime? p_datum_do, string p_cas_od, string p_cas_do,
            Int16 p_grupa, Int16 p_priorita, Int16 p_storno, Int16 p_aktivni,
            ref string errorMessage)
        {
            string logId = "OLE-InsertNotifikace";
            string logSource = "Application";
            try
            {
                OLENotifikace.PutToLog(string.Format("Parametry:p_typ={0}, p_nazev={1}, p_typ_podminky={2}, p_spustit={3}, p_perioda={4}, p_perioda_typ={5}, p_svatky={6}, p_sql_prikaz={7}, p_sql_typ={8}, p_predmet={9}, p_telo={10}, p_datum_od={11}, p_datum_do={12}, p_cas_od={13}, p_cas_do={14}, p_grupa={15}, p_priorita={16}, p_storno={17}, p_aktivni={18}, errorMessage={19}",
                    p_typ, p_nazev, p_typ_podminky, p_spustit, p_perioda, p_perioda_typ, p_svatky, p_sql_prikaz, p_sql_typ, p_predmet, p_telo, p_datum_od, p_datum_do, p_cas_od, p_cas_do, p_grupa, p_priorita, p_storno, p_aktivni, errorMessage),logId, logSource, false, false);

                int result = -1;
                int? p_sql_id_info_blob = null;
                int? p_telo_id_info_blob = null;
                // Same normalisation and checks as the overload that also stores os_cislo and
                // zdroj_info. Those two columns are left out of this insert.
                p_nazev = (p_nazev == null) ? null : ((p_nazev.Trim() == "") ? null : CommonFunkce.F_String.Left(p_nazev.Trim(), 250));
                p_sql_prikaz = (p_sql_prikaz == null) ? null : p_sql_prikaz.Trim();
                p_predmet = (p_predmet == null) ? null : p_predmet.Trim();
                p_telo = (p_telo == null) ? null : p_telo.Trim();
                OLENotifikace.PutToLog("Inicializace úspěšná", logId, logSource, false, false);

                if (!Zpravy.IsTime(ref p_cas_od))
                {
                    errorMessage += "Cas_od není v platném formátu hh:mm:ss nebo hhmmss";
                    OLENotifikace.PutToLog(errorMessage, logId, logSource, true, true);
                    return result;
                }
                // Both times are checked before any blob is written, so an invalid time leaves no
                // data behind.
                if (!Zpravy.IsTime(ref p_cas_do))
                {
                    errorMessage += "Cas_do není v platném formátu hh:mm:ss nebo hhmmss";
                    OLENotifikace.PutToLog(errorMessage, logId, logSource, true, true);
                    return result;
                }

                if (!(string.IsNullOrEmpty(p_sql_prikaz)))
                {
                    OLENotifikace.PutToLog("1A1", logId, logSource, false, false);
                    CommonData.SqlPrikaz.SaveTextToInfoBlob(ref p_sql_id_info_blob, null, null, 51, null, null, p_sql_prikaz, true, 65001, 1, null, true);
                    OLENotifikace.PutToLog("1A2", logId, logSource, false, false);
                }
                else { OLENotifikace.PutToLog("1B", logId, logSource, false, false); }
                if (!(string.IsNullOrEmpty(p_telo)))
                {
                    OLENotifikace.PutToLog("2A1", logId, logSource, false, false);
                    CommonData.SqlPrikaz.SaveTextToInfoBlob(ref p_telo_id_info_blob, null, null, 52, null, null, p_telo, true, 65001, 1, null, true);
                    OLENotifikace.PutToLog("2A2", logId, logSource, false, false);
                }
                else { OLENotifikace.PutToLog("2B", logId, logSource, false, false); }

                // Column order here must match the order of the values below one for one.
                string sql = "INSERT INTO zpr_notif ( id, typ, nazev, typ_podminky, spustit, perioda, perioda_typ, " +
                    "svatky, datum_od, datum_do, cas_od, cas_do, sql_prikaz, sql_prikaz_typ, predmet, telo, " +
                    "grupa, priorita, storno, aktivni ) " +
                    "VALUES ( {0}, " + CommonData.SqlPrikaz.ValueToString(p_typ) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_nazev) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_typ_podminky) + ", " +
                    CommonData.SqlPrikaz.ValueToString(CommonFunkce.F_DateTime.DateTimeToString17(p_spustit)) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_perioda) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_perioda_typ) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_svatky) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_datum_od) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_datum_do) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_cas_od) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_cas_do) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_sql_id_info_blob) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_sql_typ) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_predmet) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_telo_id_info_blob) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_grupa) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_priorita) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_storno) + ", " +
                    CommonData.SqlPrikaz.ValueToString(p_aktivni) + " )";
                OLENotifikace.PutToLog("Objekt sql=" + sql, logId, logSource, false, false);
                return CommonData.SqlPrikaz.InsertWithSerial(sql, "zpr_notif", "id", false, null);
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog("Výjimka=" + ex.Message, logId, logSource, true, true);
                OLENotifikace.PutToLog(ex, true);
                throw ex;
            }

        }

        /// <summary>
        /// Statická metoda, která vloží notifikální záznam do DB.
        /// </summary>
        /// <param name="p_not_id">Id notifikace.</param>
        /// <param name="p_typ">Typ adresáře.</param>
        /// <param name="p_oj_typ">Typ org. jednotky.</param>
        /// <param name="p_oj">Text nebo číslo organizační jednotky.</param>
        /// <param name="p_sql">Parametr pro přípsdný další selekt.</param>
        /// <param name="p_vztah">Pro způsob výpočet.</param>
        /// <param name="p_cil">Určí se pokud je adresář vlastníků.</param>
        /// <param name="p_adresa">Uložit finální adresu, pokud toto chcete.</param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static int InsertAdresa(int p_not_id, Int16 p_typ,
            Int16? p_oj_typ, string p_oj, string p_sql, Int16? p_vztah, Int16? p_cil,
            string p_adresa, ref string errorMessage)
        {
            int result = -1;
            int? p_sql_id_info_blob = null;
            // Unlike the notification name, p_oj is not trimmed.
            p_sql = (p_sql == null) ? null : p_sql.Trim();
            p_adresa = (p_adresa == null) ? null : p_adresa.Trim();

            // Missing relation and target are stored as 0.
            p_vztah = (p_vztah == null) ? 0 : p_vztah;
            p_cil = (p_cil == null) ? 0 : p_cil;

            if (!(string.IsNullOrEmpty(p_oj)))
            {
                // The value is cut at the last space until it fits, so whole words are dropped.
                // Example: 260 characters whose last space is at 240 become 240 characters.
                while (p_oj.Length > 250)
                {
                    p_oj = p_oj.Substring(0, p_oj.LastIndexOf(' '));
                } //zkrátí na 250 znaků a řeže na celá slova.
            }
            // Owner entries (type 1) never keep an address or target. They are cleared even when
            // given.
            if (p_typ == 1) //pokud je adresář vlastníků
            {
                p_adresa = null; //ignorovat p_adresa
                p_cil = 0; //ignorovat cil
            }

            //validace org. jednotek
            if ((p_oj_typ != null) && (!OrgJednTyp.Ciselnik().ContainsKey(p_oj_typ.Value)))
            {
                errorMessage += "Neplatný typ organizační jednotky.";
                return result;
            }
            if ((p_vztah == null) || (!VztahNadrizenosti.Ciselnik().ContainsKey(p_vztah.Value)))
            {
                errorMessage += "Neplatný vztah nadřízenosti";
                return result;
            }
            if ((p_cil != null) && (!CilAdresy.Ciselnik().ContainsKey(p_cil.Value)))
            {
                errorMessage += "Neplatný cíl zprávy";
                return result;
            }

            //pokud je vyžadována speciální sql
            if (!(string.IsNullOrEmpty(p_sql)))
            {
                // Usage code 53 marks a recipient SQL text and must match the bsqladr join.
                CommonData.SqlPrikaz.SaveTextToInfoBlob(ref p_sql_id_info_blob, null, null, 53, null, null, p_sql, true, 65001, 1, null, true);
            }
            // A missing unit is stored as the text "0".
            if (p_oj == null) { p_oj = "0"; } //default je hodnota 0

            // Returns what ExecuteNonQuery returns for the insert. Failed validation returns -1
            // earlier, with the reason appended to errorMessage.
            return CommonData.SqlPrikaz.ExecuteNonQuery("INSERT INTO zpr_notif_adr ( not_id, typ, oj_typ, oj, sql_prikaz, vztah, cil, adresa ) VALUES ( " + 
                CommonData.SqlPrikaz.ValueToString(p_not_id) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_typ) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_oj_typ) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_oj) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_sql_id_info_blob) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_vztah) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_cil) + ", " +
                CommonData.SqlPrikaz.ValueToString(p_adresa) + " )",
                false,
                null);
        }

        public List<Notif> ListNotifikaci
        {
            get { return _list; }
            set { _list = value; }
        }

        #region --- DOPLŇKOVÉ METODY ---

        /// <summary>
        /// Provede kontrolu vybraných notifikací.
        /// </summary>
        /// <param name="p_id">Požadovaná notifikace. Null pokud není třeba vybírat podle ID.</param>
        /// <param name="p_typy">Požadované typy notifikací, ve formátu 10, 11, 20.</param>
        /// <param name="p_datum_cas_spusteni">Datum a čas označující kdy se má notifikace spustit ve formátu >= '2008-12-31 231315'.
        /// Podporuje operátory < <=, =, >=, >. To por porovnávání intervalů a k placeholderům jako < Now nebo = Now.</param>
        /// <param name="p_datum">Datum dne do kterého až od kterého může notifikaci spustit. Datum ignorujte pro takto omezený rozpad.</param>
        /// <param name="p_cas">Čas dne do kterého až od kterého může notifikaci spustit. Formát hh:mm (requested), ale může to být i s vteřinami. Null pokud není třeba rozpadat.</param>
        /// <param name="p_svatky">Požadovaný 0 nebo 1 prop svatky.</param>
        /// <param name="p_storno">Požadovaný 0 nebo 1 pro stornované.</param>
        /// <param name="p_aktivni">Požadovaný 0 nebo 1 pro aktivní.</param>
        public static void ProvedNotifikace(int? p_id, string p_typy, string p_datum_cas_spusteni, DateTime? p_datum, string p_cas, Int16? p_svatky, string p_typy_zpr, Int16? p_storno, Int16? p_aktivni)
        {
            // Body and addresses are always loaded, because each check needs them.
            Notifikace not = new Notifikace(p_id, p_typy, p_datum_cas_spusteni, p_datum, p_cas, p_svatky, p_typy_zpr, p_storno, p_aktivni, true, true);
            foreach (Notif n in not.ListNotifikaci)
            {
                int id = n.Id;
                // Kontrola receives a copy of the id by ref, so a change it makes to it does not
                // reach the Notif.
                n.Kontrola(ref id);
            }
        }

        /// <summary>
        /// Zneplatní notifikace daného typu podle zdroje informací.
        /// </summary>
        /// <param name="aKod">Přesně specifikovaný číselný klíč notifikace (typ)</param>
        /// <param name="aZdrojInfo">NotifikaceTyp.ZdrojInfo. Nesmí být Null.</param>
        /// <returns>Počet zneplatněných.</returns>
        public static int ZneplatneniZdrojInfo(int aKod, string aZdrojInfo)
        {
            // Null or empty source info changes nothing and returns 0.
            if (string.IsNullOrEmpty(aZdrojInfo)) { return 0; }
            string parametr_zdroj = aZdrojInfo.Trim();
            // Example: source "ABC" with type 5 renames matching rows to "_DEL_ABC", so they no
            // longer match "ABC". The prefix is added to the untrimmed value, while the WHERE
            // clause uses the trimmed one.
            string predefinice_zdroje = "_DEL_" + aZdrojInfo;
            return CommonData.SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET zdroj_info = " + CommonData.SqlPrikaz.ValueToString(predefinice_zdroje) + string.Format(" WHERE typ = {0} AND zdroj_info = {1}", aKod, CommonData.SqlPrikaz.ValueToString(parametr_zdroj)), true, null);
        }

        #endregion
        #region --- PRIVÁTNÍ METODY ---

        private List<Notif> _selectNotifToList(int? p_id, string p_typy, string p_datum_cas_spusteni, DateTime? p_datum, string p_cas, Int16? p_svatky, Int16? p_storno, Int16? p_aktivni, bool p_vcetne_tela, bool p_vcetne_adr)
        {
            string sql = "";
            List<Notif> list = new List<Notif>();
            try
            {
                // Nulls become empty strings so the regex calls and the != "" checks below work on
                // them.
                p_datum_cas_spusteni = (p_datum_cas_spusteni == null) ? "" : p_datum_cas_spusteni;
                p_typy = (p_typy == null) ? "" : p_typy;

                // Every run of digits counts as one type, so any separator works: "10, 11;20"
                // gives 10, 11 and 20.
                System.Text.RegularExpressions.Regex rexTypy = new System.Text.RegularExpressions.Regex(@"\d+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection typy = rexTypy.Matches(p_typy);
                // Only one operator followed by one quoted date-time with a six-digit time is
                // accepted, for example ">= '2008-12-31 231315'". Any other text is ignored by the
                // filter.
                System.Text.RegularExpressions.Regex rexDatumCasSpusteni = new System.Text.RegularExpressions.Regex(@"^(<=|>=|=|<|>)\s*'\d{4}-\d{2}-\d{2}\s{1}\d{6}'$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // An invalid time drops the time filter instead of failing.
                if (!Zpravy.IsTime(ref p_cas)) { p_cas = null; }
                string p_datum_string = CommonData.SqlPrikaz.ValueToString(p_datum);
                string p_cas_string = CommonData.SqlPrikaz.ValueToString(p_cas);
                //Vlastní SQL prikaz
                sql = "SELECT n.id, n.typ, n.typ_podminky, n.spustit, n.perioda, n.perioda_typ, n.svatky, n.datum_od, n.datum_do, n.cas_od, n.cas_do, n.predmet, n.grupa, n.priorita, n.storno, n.sql_prikaz, n.telo AS telo_id, n.aktivni, bsql.informace AS sql, bsql2.kodovani AS sql_enc, bsql2.komprese AS sql_komp, ( SELECT COUNT(*) FROM zpr_notif_adr mp WHERE n.id = mp.not_id ) AS pocet_adr, n.os_cislo, ";
                if (p_vcetne_tela)
                {
                    sql += "btelo.informace AS telo, btelo2.kodovani AS telo_enc, btelo2.komprese AS telo_komp, ";
                }
                if (p_vcetne_adr)
                {
                    sql += "adr.typ AS adr_typ, adr.oj_typ, adr.oj, adr.vztah, adr.cil, adr.adresa, bsqladr.informace AS adr_sql, bsqladr2.kodovani AS adr_sql_enc, bsqladr2.komprese AS adr_sql_komp, ";
                }
                // Cuts the ", " left after the last selected column.
                sql = sql.Substring(0, sql.Length - 2) + " "; //zkrátí o poslední čárku
                sql += "FROM zpr_notif n LEFT OUTER JOIN info_blob bsql ON n.sql_prikaz = bsql.id AND ( bsql.pouziti = 51 ) LEFT OUTER JOIN info_blob2 bsql2 ON bsql.id = bsql2.id ";
                if (p_vcetne_tela)
                {
                    sql += "LEFT OUTER JOIN info_blob btelo ON n.telo = btelo.id AND ( btelo.pouziti = 52 ) LEFT OUTER JOIN info_blob2 btelo2 ON btelo.id = btelo2.id ";
                }
                if (p_vcetne_adr)
                {
                    sql += "LEFT OUTER JOIN zpr_notif_adr adr ON n.id = adr.not_id LEFT OUTER JOIN info_blob bsqladr ON adr.sql_prikaz = bsqladr.id AND ( bsqladr.pouziti = 53 ) LEFT OUTER JOIN info_blob2 bsqladr2 ON bsqladr.id = bsqladr2.id ";
                }
                sql += "WHERE ";
                // Types of 1000 and above are never listed, whatever the filters.
                sql += "n.typ < 1000 ";
                // Each filter below ends in " AND ", and the last "AND " is cut at the end.
                // Example: only p_id = 4 gives "n.typ < 1000 AND n.id = 4 ".
                if (p_id != null || p_typy != "" || p_datum_cas_spusteni != "" || p_datum != null || p_cas != null || p_svatky != null || p_storno != null || p_aktivni != null)
                {
                    sql += "AND ";
                    sql = sql + (p_id != null ? "n.id = " + p_id + " AND " : "");
                    if (typy.Count > 0)
                    {
                        sql += "( ";
                        foreach (System.Text.RegularExpressions.Match m in typy)
                        {
                            sql += "n.typ = " + m.Value + " OR ";
                        }
                        // Cuts the trailing " OR " (4 characters), giving "( n.typ = 10 OR n.typ =
                        // 11 ) AND ".
                        sql = sql.Substring(0, sql.Length - 4);
                        sql += " ) AND ";
                    }
                    sql += (rexDatumCasSpusteni.IsMatch(p_datum_cas_spusteni) ? "n.spustit " + p_datum_cas_spusteni + " AND " : "");
                    // The date must fall within datum_od..datum_do. A missing bound does not
                    // limit.
                    sql += (p_datum == null ? "" : "( n.datum_od <= " + p_datum_string + " OR n.datum_od IS NULL ) AND ( n.datum_do >= " + p_datum_string + " OR n.datum_do IS NULL ) AND ");
                    // Same window rule for the time of day, using cas_od and cas_do.
                    sql += (p_cas == null ? "" : "( n.cas_od <= " + p_cas_string + " OR n.cas_od IS NULL ) AND ( n.cas_do >= " + p_cas_string + " OR n.cas_do IS NULL ) AND ");
                    sql = sql + (p_svatky != null ? "n.svatky = " + p_svatky + " AND " : "");
                    sql = sql + (p_storno != null ? "n.storno = " + p_storno + " AND " : "");
                    sql = sql + (p_aktivni != null ? "n.aktivni = " + p_aktivni + " AND " : "");
                    // Removes the final "AND ". When p_typy holds no digits and no other filter is
                    // set, this removes the "AND " added above.
                    sql = sql.Substring(0, sql.Length - 4);
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, and the reader below still runs whatever text sql
                // holds at this point.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "_selectNotifToList", ex.Message), "AlriDor.Zpravy.Notifikace", "Application", true, true);
            }

            System.Data.IDataReader reader = null;
            try
            {
                reader = CommonData.SqlPrikaz.ExecuteReader(sql, null);
                while (reader.Read())
                {
                    // The concrete class is chosen by type. An unknown type throws and ends the
                    // whole load; the reader is still closed in finally.
                    Notif not = Notifikace.getNewNotif(CommonData.GetNullOrData.GetInt16(reader, "typ", 0));

                    not._id = CommonData.GetNullOrData.GetInt32(reader, "id", 0);
                    not.Typ_podminky = CommonData.GetNullOrData.GetInt16(reader, "typ_podminky", 0);
                    // A missing or empty spustit reads as 1 January 2000.
                    not.Spustit = CommonData.GetNullOrData.GetDateTimeFromString17(reader, reader.GetOrdinal("spustit"), new DateTime(2000, 1, 1));
                    not.Perioda = CommonData.GetNullOrData.GetInt16(reader, "perioda", 0);
                    not.Perioda_typ = new TypPeriody(CommonData.GetNullOrData.GetInt16(reader, "perioda_typ", 0));
                    not.Svatky = CommonData.GetNullOrData.GetInt16(reader, "svatky", 0);
                    not.Datum_od = CommonData.GetNullOrData.GetDateTime(reader, "datum_od");
                    not.Datum_do = CommonData.GetNullOrData.GetDateTime(reader, "datum_do");
                    not.Cas_od = CommonData.GetNullOrData.GetDateTimeFromString6(reader, "cas_od");
                    not.Cas_do = CommonData.GetNullOrData.GetDateTimeFromString6(reader, "cas_do");
                    not.Predmet = CommonData.GetNullOrData.GetString(reader, "predmet", true);
                    not.Grupa = CommonData.GetNullOrData.GetInt16(reader, "grupa", 0);
                    not.Priorita = CommonData.GetNullOrData.GetInt16(reader, "priorita", 0);
                    not.Storno = CommonData.GetNullOrData.GetInt16(reader, "storno", 0);
                    not.Aktivni = CommonData.GetNullOrData.GetInt16(reader, "aktivni", 0);

                    // The blob ids are kept next to the texts, which lets the notification refer
                    // back to its stored blobs.
                    not._sql_id_blobu = CommonData.GetNullOrData.GetInt32(reader, "sql_prikaz");
                    not._telo_id_blobu = CommonData.GetNullOrData.GetInt32(reader, "telo_id");

                    not.Os_Cislo = CommonData.GetNullOrData.GetDecimal(reader, "os_cislo");
                    string bsql = CommonData.GetNullOrData.GetBlobString(reader, reader.GetOrdinal("sql"), true, CommonData.GetNullOrData.GetInt16(reader, "sql_komp"), CommonData.GetNullOrData.GetInt32(reader, "sql_enc"));
                    bsql = (bsql == null) ? "" : bsql;
                    // The stored SQL is split at semicolons into separate commands, for example
                    // "SELECT a; SELECT b" gives two entries. Empty pieces give no entry.
                    System.Text.RegularExpressions.Regex rEx = new System.Text.RegularExpressions.Regex(@"([^\;])+(?=(;|\b))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (System.Text.RegularExpressions.Match m in rEx.Matches(bsql))
                    {
                        not.Sql_prikaz.Add(m.Value.Trim());
                    }
                    if (p_vcetne_tela)
                    {
                        // A missing body becomes an empty string, so Trim cannot meet null.
                        not.Telo = CommonData.GetNullOrData.GetBlobString(reader, reader.GetOrdinal("telo"), "", CommonData.GetNullOrData.GetInt16(reader, "telo_komp"), CommonData.GetNullOrData.GetInt32(reader, "telo_enc"));
                        not.Telo = not.Telo.Trim();
                    }
                    int p_pocet_adr = CommonData.GetNullOrData.GetInt32(reader, "pocet_adr", 0);
                    // With the address join, a notification with n recipients fills n consecutive
                    // rows. This row holds the first recipient, and the loop reads the next n - 1
                    // rows into the same Notif so the outer Read starts on the next notification.
                    // Without the join, pocet_adr still counts addresses, but nothing is read for
                    // them.
                    if (p_vcetne_adr && p_pocet_adr > 0)
                    {
                        _pridej_adresata_z_readeru(ref not, ref reader);
                        p_pocet_adr--;
                        // The count is checked before Read so that no row belonging to the next
                        // notification is used up.
                        while ((p_pocet_adr) > 0 && reader.Read())
                        {
                            _pridej_adresata_z_readeru(ref not, ref reader);
                            p_pocet_adr--;
                        }
                    }
                    list.Add(not);
                }
            }
            finally
            {
                if (reader != null) { reader.Close();reader.Dispose(); }
            }
            return list;
        }

        private void _pridej_adresata_z_readeru(ref Notif not, ref System.Data.IDataReader reader)
        {
            Adresat adresat = new Adresat();
            // A null unit type, relation or target reads as 2, unlike the 0 stored for them on
            // insert.
            adresat.Oj_typ = new OrgJednTyp(CommonData.GetNullOrData.GetInt16(reader, "oj_typ", 2));
            adresat.Oj = CommonData.GetNullOrData.GetString(reader, "oj", "", true);
            adresat.Vztah = new VztahNadrizenosti(CommonData.GetNullOrData.GetInt16(reader, "vztah", 2));
            adresat.Cil = new CilAdresy(CommonData.GetNullOrData.GetInt16(reader, "cil", 2));
            adresat.Adres = CommonData.GetNullOrData.GetString(reader, "adresa", "", true);
            adresat.Sql = CommonData.GetNullOrData.GetBlobString(reader, reader.GetOrdinal("adr_sql"), CommonData.GetNullOrData.GetInt16(reader, "adr_sql_komp"), CommonData.GetNullOrData.GetInt32(reader, "adr_sql_enc"));
            // A missing recipient SQL becomes an empty string.
            adresat.Sql = (adresat.Sql == null) ? "" : adresat.Sql.Trim();
            adresat.Typ = CommonData.GetNullOrData.GetInt16(reader, "adr_typ", 0);
            // Only type 0 (recipients) and 1 (owners) are kept. A row of any other type is read
            // and dropped.
            switch (adresat.Typ)
            {
                case 0:
                    not.Adresati.Add(adresat);
                    break;
                case 1:
                    not.Vlastnici.Add(adresat);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Statická tovární metoda, která najde ve svém assembly zadanou notifikaci a vrací instanci třídy této notifikace.
        /// </summary>
        /// <param name="typ"></param>
        /// <returns></returns>
        public static Notif getNewNotif(Int16 typ)
        {
            try
            {
                // Each call loads "Zdroje" again and creates one instance of every Notif_ class
                // until one reports the requested Typ. Every such class needs a public
                // parameterless constructor, and the first match wins if two report the same Typ.
                foreach (System.Type t in Assembly.Load("Zdroje").GetTypes().Select(n => n).Distinct().Where(n => n.Name != null && n.Name.StartsWith("Notif_")))
                {
                    Notif not = (Notif)t.GetConstructor(new Type[] { }).Invoke(new object[] { });
                    if (not.Typ == typ) { return not; }
                }
                // Reached when no Notif_ class reports this type.
                throw new Exception("Nepodařilo se inicializovat notifikaci Notif_... s Typem " + typ + ". Tato třída se v projektu nenachází.");
            }
            catch (ReflectionTypeLoadException ex)
            {
                string ldrMsg = string.Empty;
                // The loader messages are joined into one text, because the new exception does not
                // keep ReflectionTypeLoadException's list of them.
                foreach (Exception lme in ex.LoaderExceptions)
                {
                    ldrMsg += lme.Message + " ";
                }
                if (!string.IsNullOrEmpty(ldrMsg))
                {
                    ldrMsg = "LoaderExceptions [" + ldrMsg + "]";
                }
                throw new Exception(ex.Message + " " + ldrMsg);
            }
            catch (System.InvalidOperationException ex)
            {
                // A Notif_ class without a parameterless constructor makes Invoke throw here; the
                // cause is kept as the inner exception.
                throw new Exception("Nepodařilo se inicializovat notifikaci Notif_... s Typem " + typ + ". Tato třída se v projektu nenachází.", ex);
            }
        }

    }
}
