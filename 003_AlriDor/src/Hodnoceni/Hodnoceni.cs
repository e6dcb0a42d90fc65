/*
 * Works out and presents the workflow state of evaluation records (hz_hod_hla) and reads and
 * updates their header fields. GetStavHodnoceni builds a state for each id from one aggregate SQL
 * query. The enum-to-colour and enum-to-text helpers present those states, and
 * StringToStavHodnoceni reverses the text mapping. StavyHodnoceni and Hlavicka fill DataTables
 * from readers and then hand them to _addStavToTable with the names of their state columns. The
 * update methods write the evaluator, the acknowledgement and agreement flags and the lock flag.
 * Locking is checked against the action's termin_od/termin_do window in both Zamknuto and
 * GetZamknuto.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Prava;
using AlriDor.Obecne;
using AlriDor.Extensions;
using AlriDor.PracovniMista;


namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {
        /// <summary>
        /// Vrací stav hodnocení pro zadané hodnocení
        /// </summary>
        private static Dictionary<int, AlriDor.Hodnoceni.Hodnoceni.StavHodnoceni> GetStavHodnoceni(List<int> ids)
        {
            // Builds one state per id returned by the query. Ids that have no hz_hod_hla row get
            // no dictionary entry.
            Dictionary<int, AlriDor.Hodnoceni.Hodnoceni.StavHodnoceni> stavy = new Dictionary<int, StavHodnoceni>();

            // Each subquery gives one figure per header. The sums of body_obd and hodnoceni are
            // split by sta_edt 2 or 1, only druh = 1 goals are counted, the counts cover zdroj = 3
            // items, pol rows with sta_edt 2 (all of them and those with null body_obd), transfer
            // rows in hz_h2m and training rows with a non-empty splneno. The id list goes through
            // SqlPrikaz.WhereInClausule with the limit 100.
            string sql = $@"SELECT h.id, h.datum_hodnoceni, h.zamknuto,
(SELECT sum(pol.body_obd) FROM hz_hod_pol pol WHERE pol.idp = h.id AND pol.sta_edt = 2 ) AS ldcBodyObdKomp,
(SELECT sum(cil.hodnoceni) FROM hz_hod_cil cil WHERE cil.idp = h.id AND cil.druh = 1 AND cil.sta_edt = 2 ) AS ldcBodyObdCil,
(SELECT sum(pols.body_obd) FROM hz_hod_pol pols WHERE pols.idp = h.id AND pols.sta_edt = 1 ) AS ldcBodyObdKompS,
(SELECT sum(cils.hodnoceni) FROM hz_hod_cil cils WHERE cils.idp = h.id AND cils.druh = 1 AND cils.sta_edt = 1 ) AS ldcBodyObdCilS,
(SELECT count(*) FROM hz_hod_pol poli WHERE poli.idp = h.id AND poli.zdroj = 3) AS llCountIndKomp,
(SELECT count(*) FROM hz_hod_cil cili WHERE cili.idp = h.id AND cili.druh = 1 AND cili.zdroj = 3) AS llCountIndCil,
(SELECT count(*) FROM hz_hod_pol polz WHERE polz.idp = h.id AND polz.sta_edt = 2) AS llZaznamu,
(SELECT count(*) FROM hz_hod_pol polz2 WHERE polz2.idp = h.id AND polz2.sta_edt = 2 AND polz2.body_obd IS NULL) AS llZaznamu2,
(SELECT count(*) FROM hz_h2m pren WHERE pren.idh = h.id) AS llCountPrenos,
(SELECT count(*) FROM hz_hod_sko skoi WHERE skoi.idp = h.id AND skoi.splneno <> '') AS llCountSkoleni
FROM hz_hod_hla h
WHERE {SqlPrikaz.WhereInClausule("h.id IN ({0})", ids, 100)}";

            IDataReader reader = SqlPrikaz.ExecuteReader(sql, null);

            while (reader.Read())
            {
                int id = (int)GetNullOrData.GetInt32(reader, "id");
                // A missing datum_hodnoceni is replaced by 1 January 1900. The Spusteno check
                // below compares against the same date, so both must stay in step.
                DateTime ldDatumHodnoceni = GetNullOrData.GetDateTime(reader, "datum_hodnoceni",new DateTime(1900,1,1));
                short locked = (short)GetNullOrData.GetInt16(reader, "zamknuto");
                int ldcBodyObdKomp = (int)GetNullOrData.GetInt32(reader, "ldcBodyObdKomp");
                int ldcBodyObdCil = (int)GetNullOrData.GetInt32(reader, "ldcBodyObdCil");
                int ldcBodyObdKompS = (int)GetNullOrData.GetInt32(reader, "ldcBodyObdKompS");
                int ldcBodyObdCilS = (int)GetNullOrData.GetInt32(reader, "ldcBodyObdCilS");
                int llCountIndKomp = (int)GetNullOrData.GetInt32(reader, "llCountIndKomp");
                int llCountIndCil = (int)GetNullOrData.GetInt32(reader, "llCountIndCil");
                int llZaznamu = (int)GetNullOrData.GetInt32(reader, "llZaznamu");
                int llZaznamu2 = (int)GetNullOrData.GetInt32(reader, "llZaznamu2");
                int llCountPrenos = (int)GetNullOrData.GetInt32(reader, "llCountPrenos");
                int llCountSkoleni = (int)GetNullOrData.GetInt32(reader, "llCountSkoleni");
                // lde_doplneno is 1 only when there is at least one sta_edt 2 item and none of
                // them has null body_obd. For example, 4 items with 0 nulls gives 1, and 4 items
                // with 1 null gives 0.
                short lde_doplneno = 0;
                if (llZaznamu > 0 && llZaznamu2 < 1)
                    lde_doplneno = 1;

                // The checks below run in a fixed order and each match overwrites the previous
                // state, so the last true condition wins. For example, with self-evaluation points
                // 5, a set datum_hodnoceni and no sta_edt 2 points, the state ends as Spusteno,
                // not Sebehodnoceni.
                if (id > 0)
                    stavy[id] = StavHodnoceni.Zalozeno;
                else
                    stavy[id] = StavHodnoceni.Prihlasen;

                // Any item or goal with zdroj = 3, or any completed training, marks the record as
                // Rozpracovano, unless a later condition overrides it.
                if (llCountIndKomp > 0)
                    stavy[id] = StavHodnoceni.Rozpracovano;

                if (llCountIndCil > 0)
                    stavy[id] = StavHodnoceni.Rozpracovano;

                if (llCountSkoleni > 0)
                    stavy[id] = StavHodnoceni.Rozpracovano;

                // A positive sum of sta_edt 1 points for competences or goals moves the state to
                // Sebehodnoceni.
                if (ldcBodyObdKompS > 0)
                    stavy[id] = StavHodnoceni.Sebehodnoceni;

                if (ldcBodyObdCilS > 0)
                    stavy[id] = StavHodnoceni.Sebehodnoceni;

                // Any real evaluation date, meaning anything other than the 1900 placeholder,
                // gives Spusteno.
                if (ldDatumHodnoceni != new DateTime(1900, 1, 1))
                    stavy[id] = StavHodnoceni.Spusteno;
                
                // A positive sum of sta_edt 2 points on either competences or goals gives
                // Hodnoceno.
                if (ldcBodyObdKomp > 0)
                    stavy[id] = StavHodnoceni.Hodnoceno;

                if (ldcBodyObdCil > 0)
                    stavy[id] = StavHodnoceni.Hodnoceno;

                if (lde_doplneno == 1)
                    stavy[id] = StavHodnoceni.Ukonceno;

                // A lock flag of 1 overrides every content-based state.
                if (locked == 1)
                    stavy[id] = StavHodnoceni.Zamknuto;

                // Vyplaceno applies only when Zakaznik.IsCurrent matches this customer code and
                // transfer rows exist. It is checked last, so it even overrides Zamknuto.
                if (Zakaznik.IsCurrent("PELRONO") && llCountPrenos > 0)
                    stavy[id] = StavHodnoceni.Vyplaceno;
            }

            return stavy;
        }

        /// <summary>
        /// Vrací barvu pro zadaný stav hodnocení
        /// </summary>
        public static Color GetStavColor(StavHodnoceni stav)
        {
            // Each state has a fixed RGB colour. Prihlasen and any value not listed fall through
            // to white.
            switch (stav)
            {
                case StavHodnoceni.Zalozeno: return Color.FromArgb(255, 255, 155);
                case StavHodnoceni.Sebehodnoceni: return Color.FromArgb(255, 155, 255);
                case StavHodnoceni.Rozpracovano: return Color.FromArgb(255, 155, 155);
                case StavHodnoceni.Spusteno: return Color.FromArgb(155, 255, 255);
                case StavHodnoceni.Hodnoceno: return Color.FromArgb(155, 255, 155);
                case StavHodnoceni.Ukonceno: return Color.FromArgb(155, 155, 55);
                case StavHodnoceni.Zamknuto: return Color.FromArgb(155, 55, 55);
                case StavHodnoceni.Vyplaceno: return Color.FromArgb(55, 55, 155);
            }

            return Color.FromArgb(255, 255, 255);
        }

        /// <summary>
        /// Metoda vrací název aktuálního stavu hodnocení.
        /// </summary>
        /// <param name="stav">Stav hodnocení.</param>
        /// <returns></returns>
        public static string StavHodnoceniToString(StavHodnoceni stav)
        {
            // Each label passes through ReadGlobalResource.ZmenaTextu, so the returned text
            // depends on the resource translation in effect. Prihlasen and any unlisted value get
            // the default label.
            switch (stav)
            {
            case StavHodnoceni.Zalozeno:
                return ReadGlobalResource.ZmenaTextu("[%Založeno%]");
            case StavHodnoceni.Sebehodnoceni:
                return ReadGlobalResource.ZmenaTextu("[%Sebehodnocení%]");
            case StavHodnoceni.Rozpracovano:
                return ReadGlobalResource.ZmenaTextu("[%Rozpracováno%]");
            case StavHodnoceni.Spusteno:
                return ReadGlobalResource.ZmenaTextu("[%Spuštěno%]");
            case StavHodnoceni.Vyplaceno:
                return ReadGlobalResource.ZmenaTextu("[%Vyplaceno%]");
            case StavHodnoceni.Hodnoceno:
                return ReadGlobalResource.ZmenaTextu("[%Hodnoceno%]");
            case StavHodnoceni.Ukonceno:
                return ReadGlobalResource.ZmenaTextu("[%Ukončeno%]");
            case StavHodnoceni.Zamknuto:
                return ReadGlobalResource.ZmenaTextu("[%Zamknuto%]");
            default:
                return ReadGlobalResource.ZmenaTextu("[%Přihlášen%]");
            }

        }

        /// <summary>
        /// This is the reverse of StavHodnoceniToString: it compares the input with each translated
        /// label in turn. It only works on text produced under the same translation, and any string
        /// that does not match returns Prihlasen.
        /// </summary>
        public static AlriDor.Hodnoceni.Hodnoceni.StavHodnoceni StringToStavHodnoceni(string stav)
        {
            if (ReadGlobalResource.ZmenaTextu("[%Založeno%]") == stav)
                return StavHodnoceni.Zalozeno;
            if (ReadGlobalResource.ZmenaTextu("[%Sebehodnocení%]") == stav)
                return StavHodnoceni.Sebehodnoceni;
            if (ReadGlobalResource.ZmenaTextu("[%Rozpracováno%]") == stav)
                return StavHodnoceni.Rozpracovano;
            if (ReadGlobalResource.ZmenaTextu("[%Spuštěno%]") == stav)
                return StavHodnoceni.Spusteno;
            if (ReadGlobalResource.ZmenaTextu("[%Hodnoceno%]") == stav)
                return StavHodnoceni.Hodnoceno;
            if (ReadGlobalResource.ZmenaTextu("[%Ukončeno%]") == stav)
                return StavHodnoceni.Ukonceno;
            if (ReadGlobalResource.ZmenaTextu("[%Zamknuto%]") == stav)
                return StavHodnoceni.Zamknuto;
            if (ReadGlobalResource.ZmenaTextu("[%Vyplaceno%]") == stav)
                return StavHodnoceni.Vyplaceno;
            return StavHodnoceni.Prihlasen;

        }


        /// <summary>
        /// Marked as a Select data-object method, so it can serve as a data source for a state
        /// dropdown.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<int, string> Cislenik_Stavu()
        {
            // The keys are the enum's integer values and the values are their translated labels,
            // in the order Enum.GetValues returns them.
            Dictionary<int, string> ldcStavy = new Dictionary<int, string>();
            foreach (StavHodnoceni ns in Enum.GetValues(typeof(StavHodnoceni)))
            {
                ldcStavy.Add((int)ns, StavHodnoceniToString(ns));
            }
            return ldcStavy;
        }
        
        /// <summary>
        /// Metoda vrátí tabulku se stavem hodnocení u jednotlivých hodnocení.
        /// </summary>
        public static DataTable StavyHodnoceni()
        {
            // Passing null selects every action, with no filter on the action number.
            return StavyHodnoceni(null);
        }
        /// <summary>
        /// Metoda vrátí tabulku se stavem hodnocení u jednotlivých hodnocení.
        /// </summary>
        /// <param name="cisla">Pokud je seznam hodnotících akcí není prázdný, vrací pouze vybrané hodnocení. V případě prázdného seznamu vrací všechny hodnocení.</param>
        public static DataTable StavyHodnoceni(List<string> cisla)
        {
            // Both null and an empty list leave out the WHERE clause, so every action is read. A
            // non-empty list limits rows to actions whose cislo is in it. The ORDER BY is always
            // appended, with newest periods first.
            string sql = @"SELECT a.cislo, a.nazev, a.obdobi_od, a.obdobi_do, a.termin_od, a.termin_do,
	h.id, h.os_cislo, z.prijmeni, z.jmeno, h.stredisko, h.cislo_pom, h.prac_str,
	zh.jmeno AS jmeno_hodn, zh.prijmeni AS prijmeni_hodn, h.datum
FROM hz_akce_plan a
	INNER JOIN hz_hod_hla h ON h.id_ha = a.id
	INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo
	INNER JOIN prac_pom p ON p.os_cislo = h.os_cislo AND p.cislo_pom = h.cislo_pom
	LEFT OUTER JOIN pracovnici zh ON zh.os_cislo = h.hodnotil " +
                (cisla == null || cisla.Count == 0 ?
                    "" :
                    "WHERE " + SqlPrikaz.WhereInClausule("a.cislo IN ({0})", cisla, 100) + " "
                ) +
                "ORDER BY a.obdobi_od DESC, a.obdobi_do DESC, a.nazev, z.prijmeni, h.cislo_pom";



            // The column names match the keys written row by row below. The last column, "stav",
            // is left empty in the loop and passed to _addStavToTable afterwards.
            DataTable dt = new DataTable("hz_stavy");
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("obdobi_od", typeof(DateTime));
            dt.Columns.Add("obdobi_do", typeof(DateTime));
            dt.Columns.Add("termin_od", typeof(DateTime));
            dt.Columns.Add("termin_do", typeof(DateTime));
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("stredisko", typeof(string));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("jmeno_hodn", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("stav", typeof(string));

            IDataReader reader = null;
            RadkovePrava rp = Globals.RadkovePrava;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql, null);
                while (reader.Read())
                {
                    // os_cislo and cislo_pom are read before the row is built because they are
                    // passed to rp.OsCislo. Rows where it returns false are skipped and never
                    // reach the table.
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(reader, "os_cislo");
                    short cislo_pom = (short)GetNullOrData.GetInt16(reader, "cislo_pom");
                    if (!rp.OsCislo(os_cislo, cislo_pom))
                        continue;
                    DataRow dr = dt.NewRow();
                    dr["cislo"] = GetNullOrData.GetDbString(reader, "cislo");
                    dr["nazev"] = GetNullOrData.GetDbStringPreklad(reader, "nazev");
                    dr["obdobi_od"] = GetNullOrData.GetDbDateTime(reader, "obdobi_od");
                    dr["obdobi_do"] = GetNullOrData.GetDbDateTime(reader, "obdobi_do");
                    dr["termin_od"] = GetNullOrData.GetDbDateTime(reader, "termin_od");
                    dr["termin_do"] = GetNullOrData.GetDbDateTime(reader, "termin_do");
                    dr["id"] = GetNullOrData.GetDbInt32(reader, "id");
                    dr["os_cislo"] = os_cislo;
                    // The name is stored as surname, a space, then first name. jmeno_hodn below
                    // follows the same format for the evaluator, who comes from a left join.
                    dr["jmeno"] = (GetNullOrData.GetDbString(reader, "prijmeni") + " " + GetNullOrData.GetDbString(reader, "jmeno"));
                    dr["stredisko"] = GetNullOrData.GetDbString(reader, "stredisko");
                    dr["cislo_pom"] = cislo_pom;
                    dr["prac_str"] = GetNullOrData.GetDbString(reader, "prac_str");
                    dr["jmeno_hodn"] = (GetNullOrData.GetDbString(reader, "prijmeni_hodn") + " " + GetNullOrData.GetDbString(reader, "jmeno_hodn"));
                    dr["datum"] = GetNullOrData.GetDbDateTime(reader, "datum");
                    dt.Rows.Add(dr);
                }
            }
            finally
            {
                // The reader is closed and disposed even if a row fails to load, and before the
                // table goes on to _addStavToTable.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();
                    reader.Dispose();
                }
            }

            // Receives the id column and the "stav" text column. Hlavicka also passes a numeric
            // column, but here null is passed in that place.
            _addStavToTable("id", null, "stav", ref dt);

            return dt;
        }
        
        /// <summary>
        /// Metoda vytvoří tabulku s hlavičkou hodnoceni
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable Hlavicka(int Id)
        {
            // The header is read by evaluation id. Action dates come through the inner join on
            // hz_akce_plan. The cost centre name, the employment type's sluz_zakon and the
            // exception period come from left joins, so they can be null.
            string sql = @"SELECT h.id_ha, h.os_cislo, h.perioda, h.cislo_pom,
                            h.id_pracmista, s.nazev, h.skupina, h.cis_kat,
                            h.hodnotil, h.schvalil, h.obeznamen, h.souhlasil, h.zamknuto,
                            h.datum_hodnoceni, h.jiny_duvod, a.obdobi_od, a.obdobi_do, a.termin_od, a.termin_do,
                            h.prac_str, h.stredisko, druh.sluz_zakon, a.prenos_h2m, a.obdobi_h2m, a.koeficient_h2m,
                            v.obdobi_od AS vyjimka_od, v.obdobi_do AS vyjimka_do
                            FROM hz_hod_hla h
                                 INNER JOIN hz_akce_plan a ON a.id = h.id_ha
                                 LEFT OUTER JOIN stred s ON h.prac_str = s.str
                                 LEFT OUTER JOIN prac_pom p ON p.os_cislo = h.os_cislo AND p.cislo_pom = h.cislo_pom
                                 LEFT OUTER JOIN cis_druh_pom druh ON druh.uziv_druh = p.druh_pom_j
                                 LEFT OUTER JOIN hz_hod_vcasovosti v ON v.id_hla = h.id
                            WHERE h.id = " + Id.ToString();
            // Some columns are filled from the query, others are derived (names, labels, lock
            // state, "stav"). stav_app and stav_app_text are left for _addStavToTable.
            DataTable dtHodHla = new DataTable("hz_hod_hla");
            dtHodHla.Columns.Add("id", typeof(int));
            dtHodHla.Columns.Add("id_ha", typeof(int));
            dtHodHla.Columns.Add("nazev_akce", typeof(string));
            dtHodHla.Columns.Add("jiny_duvod", typeof(string));
            dtHodHla.Columns.Add("zamestnanec", typeof(string));
            dtHodHla.Columns.Add("os_cislo", typeof(decimal));
            dtHodHla.Columns.Add("cislo_pom", typeof(string));
            dtHodHla.Columns.Add("id_pracmista", typeof(int));
            dtHodHla.Columns.Add("prac_misto", typeof(string));
            dtHodHla.Columns.Add("cislo_PM", typeof(string));
            dtHodHla.Columns.Add("kmen_str", typeof(string));
            dtHodHla.Columns.Add("stredisko", typeof(string));
            dtHodHla.Columns.Add("prac_str", typeof(string));
            dtHodHla.Columns.Add("hodnotil", typeof(string));
            dtHodHla.Columns.Add("schvalil", typeof(string));
            dtHodHla.Columns.Add("datum", typeof(DateTime));
            dtHodHla.Columns.Add("datum_od", typeof(DateTime));
            dtHodHla.Columns.Add("datum_do", typeof(DateTime));
            dtHodHla.Columns.Add("vyjimka_od", typeof(DateTime));
            dtHodHla.Columns.Add("vyjimka_do", typeof(DateTime));
            dtHodHla.Columns.Add("perioda", typeof(string));
            dtHodHla.Columns.Add("skupina", typeof(int));
            dtHodHla.Columns.Add("cis_kat", typeof(int));
            dtHodHla.Columns.Add("obeznamen", typeof(short));
            dtHodHla.Columns.Add("souhlasil", typeof(short));
            dtHodHla.Columns.Add("zamknuto", typeof(short));
            dtHodHla.Columns.Add("stav", typeof(string));
            dtHodHla.Columns.Add("stav_app", typeof(int));
            dtHodHla.Columns.Add("stav_app_text", typeof(string));
            dtHodHla.Columns.Add("sluz_zakon", typeof(bool));
            dtHodHla.Columns.Add("sluz_zakon_text", typeof(string));
            dtHodHla.Columns.Add("prenos_h2m", typeof(short));
            dtHodHla.Columns.Add("obdobi_h2m", typeof(DateTime));
            dtHodHla.Columns.Add("koeficient_h2m", typeof(decimal));
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql, null);
                while (dr.Read())
                {
                    DataRow nr = dtHodHla.NewRow();
                    nr["id"] = Id;
                    nr["id_ha"] = GetNullOrData.GetDbInt32(dr, "id_ha");
                    // Ordinal 0 is id_ha. The action name is only fetched, and translated, when
                    // the header has an action id.
                    if (!dr.IsDBNull(0))
                    {
                        string nazevSql = "SELECT nazev FROM hz_akce_plan WHERE id = " + dr.GetInt32(dr.GetOrdinal("id_ha"));
                        nr["nazev_akce"] = SqlPrikaz.ExecuteScalarStringPreklad(nazevSql, string.Empty);
                    }
                    decimal os_cislo = (decimal)GetNullOrData.GetDecimal(dr, "os_cislo");
                    // Names for the employee, evaluator and approver come from
                    // Funkce.Pracovnik.CeleJmeno using the personal numbers, not from the query.
                    nr["zamestnanec"] = Funkce.Pracovnik.CeleJmeno(os_cislo);
                    nr["os_cislo"] = os_cislo;
                    nr["cislo_pom"] = GetNullOrData.GetDbInt32(dr, "cislo_pom");
                    // Without a workplace id, the column gets DBNull and the workplace name and
                    // number stay empty.
                    int? pracmisto_id = GetNullOrData.GetInt32(dr, dr.GetOrdinal("id_pracmista"));
                    nr["id_pracmista"] = (pracmisto_id != null ? (object)pracmisto_id : DBNull.Value);
                    if (pracmisto_id != null)
                    {
                        nr["prac_misto"] = PracMisto.CelyNazev((int)pracmisto_id);
                        nr["cislo_PM"] = PracMisto.CisloPM((int)pracmisto_id);
                    }
                    nr["jiny_duvod"] = GetNullOrData.GetDbString(dr, "jiny_duvod", true);
                    // kmen_str holds the stredisko code, while the "stredisko" column holds the
                    // joined cost-centre name for prac_str.
                    nr["kmen_str"] = GetNullOrData.GetString(dr, "stredisko", true);
                    nr["prac_str"] = GetNullOrData.GetString(dr, "prac_str", true);
                    nr["stredisko"] = GetNullOrData.GetString(dr, "nazev", true);
                    DateTime? datum_hodnoceni = GetNullOrData.GetDateTime(dr, "datum_hodnoceni");
                    if (datum_hodnoceni == null)
                        nr["datum"] = DBNull.Value;
                    else
                        nr["datum"] = datum_hodnoceni;
                    nr["datum_od"] = GetNullOrData.GetDbDateTime(dr, "obdobi_od");
                    nr["datum_do"] = GetNullOrData.GetDbDateTime(dr, "obdobi_do");
                    nr["vyjimka_od"] = GetNullOrData.GetDbDateTime(dr, "vyjimka_od");
                    nr["vyjimka_do"] = GetNullOrData.GetDbDateTime(dr, "vyjimka_do");
                    decimal hodnotil = (decimal)GetNullOrData.GetDecimal(dr, dr.GetOrdinal("hodnotil"));
                    nr["hodnotil"] = Funkce.Pracovnik.CeleJmeno(hodnotil);
                    nr["schvalil"] = Funkce.Pracovnik.CeleJmeno((decimal)GetNullOrData.GetDecimal(dr, dr.GetOrdinal("schvalil")));
                    // The period becomes a number followed by a word form.
                    // F_String.SkloneniPodleCisla picks one of the three forms of "měsíc" from the
                    // number. A null period leaves the column empty.
                    int? lcnperioda = GetNullOrData.GetInt32(dr, dr.GetOrdinal("perioda"));
                    if (lcnperioda != null)
                        nr["perioda"] = lcnperioda.ToString() + " " + F_String.SkloneniPodleCisla((double)lcnperioda, "měsíc", "měsíce", "měsíců");
                    nr["skupina"] = GetNullOrData.GetDbInt32(dr, "skupina");
                    nr["cis_kat"] = GetNullOrData.GetDbInt32(dr, "cis_kat");
                    nr["obeznamen"] = GetNullOrData.GetInt32(dr, "obeznamen", 0);
                    nr["souhlasil"] = GetNullOrData.GetInt32(dr, "souhlasil", 0);
                    var idpkHlavicky = GetNullOrData.GetInt16(dr, dr.GetOrdinal("zamknuto"), (short)0);
                    var obdobiOd = GetNullOrData.GetDateTime(dr, "termin_od");
                    var obdobiDo = GetNullOrData.GetDateTime(dr, "termin_do");
                    // The shown lock state is forced to 1 when today is outside the action's
                    // termin_od/termin_do window. Otherwise the stored flag is used, with 0 for
                    // null. For example, termin_do of yesterday shows 1 even if zamknuto is 0.
                    // GetZamknuto applies the same rule.
                    nr["zamknuto"] = (((obdobiOd != null && obdobiOd > DateTime.Now.Date) ||
                                         (obdobiDo != null && obdobiDo < DateTime.Now.Date)) ? (short)1 : idpkHlavicky);
                    // "stav" is "1" only when the record has both an evaluation date and a
                    // non-zero evaluator number. Otherwise it is "0".
                    if (datum_hodnoceni != null && hodnotil != 0)
                        nr["stav"] = "1";
                    else
                        nr["stav"] = "0";
                    // A non-zero sluz_zakon, or a missing one read as 0, picks between the two
                    // translated employment-type labels.
                    bool sluz_zakon = GetNullOrData.GetInt16(dr, "sluz_zakon", 0) != 0;
                    nr["sluz_zakon"] = sluz_zakon;
                    nr["sluz_zakon_text"] = (sluz_zakon ? ReadGlobalResource.ZmenaTextu("[%Služební poměr%]") : ReadGlobalResource.ZmenaTextu("[%Pracovní poměr%]"));
                    nr["prenos_h2m"] = GetNullOrData.GetInt16(dr, "prenos_h2m", 0);
                    nr["obdobi_h2m"] = GetNullOrData.GetDbDateTime(dr, "obdobi_h2m");
                    nr["koeficient_h2m"] = GetNullOrData.GetDbDecimal(dr, "koeficient_h2m");

                    dtHodHla.Rows.Add(nr);
                }
            }
            finally
            {
                // The reader is released before _addStavToTable runs.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }
            // Here the numeric column stav_app is passed along with the text column, unlike in
            // StavyHodnoceni.
            _addStavToTable("id", "stav_app", "stav_app_text", ref dtHodHla);

            return dtHodHla;
        }

        /// <summary>
        /// Vrací tabulku s hlavičkou hodnoceni pro AP
        /// </summary>
        /// <param name="al_idproc">ID záznamu v DPA_vaz_prac.</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable HlavickaHodProAP(int al_idproc)
        {
            // Looks up the header whose id_ap equals the given value. When none is found, the
            // scalar default 0 is passed to Hlavicka as the id.
            return (Hlavicka(SqlPrikaz.ExecuteScalarInt32("select id from hz_hod_hla where id_ap=" + al_idproc.ToString(), 0)));
        }

        public static void UpdateHodnotitel(int idp)
        {
            // Records the current user, or the user being represented as given by
            // Globals.OsCisloAktUserNeboZastupovany, as evaluator, with today's date and no time
            // part as the evaluation date.
            SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_hla SET hodnotil = " + Globals.OsCisloAktUserNeboZastupovany.ToString() + ", datum_hodnoceni = " +
                SqlPrikaz.DateTimeToString(DateTime.Now.Date) + " WHERE id = " + idp.ToString(), true);
        }

        public static void Update_hlavicka(int idp, short obeznamen, short souhlasil)
        {
            // The id parameter is used by the date lookup first, and the same collection is then
            // extended for the UPDATE.
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("id", DbType.Int32, idp)
            };
            // The anonymous object only gives ToList the shape of the result. Its DateTime.Now
            // values are not written. FirstOrDefault gives null when the id has no row.
            var dates = SqlPrikaz.ExecuteCommand("SELECT d_obeznamen, d_souhlasil FROM hz_hod_hla h WHERE h.id = @id", true, ref pp).ToList(new
            { d_obeznamen = (DateTime?)DateTime.Now, d_souhlasil = (DateTime?)DateTime.Now }).FirstOrDefault();
            // A flag of 1 keeps any date already stored and uses today only when there is none, so
            // confirming again does not move the date. Any other flag value clears the date. For
            // example, obeznamen 1 with a stored d_obeznamen keeps that stored value.
            pp.AddRange(new List<VelmeZo>
            {
                new VelmeZo("obeznamen", DbType.Int16, obeznamen),
                new VelmeZo("d_obeznamen", DbType.DateTime, obeznamen == 1 ? (dates?.d_obeznamen ?? DateTime.Now.Date) : (DateTime?)null),
                new VelmeZo("souhlasil", DbType.Int16, souhlasil),
                new VelmeZo("d_souhlasil", DbType.DateTime, souhlasil == 1 ? (dates?.d_souhlasil ?? DateTime.Now.Date) : (DateTime?)null)
            });
            string sql = "UPDATE hz_hod_hla SET obeznamen = @obeznamen, d_obeznamen = @d_obeznamen, souhlasil = @souhlasil, d_souhlasil = @d_souhlasil WHERE id = @id";
            SqlPrikaz.ExecuteNonQuery(sql, ref pp, true);
        }

        /// <summary>
        /// Metoda nastaví příznak zamčení hodnocení. Je-li zamkne, nelze hodnocení nijak editovat.
        /// </summary>
        /// <param name="idp">ID hodnocení</param>
        /// <param name="zamknuto">True - zamčeno, False - odemčeno.</param>
        public static bool Zamknuto(int idp, short zamknuto, out string error)
        {
            // error stays empty on success. The lock-completeness check fills it when it refuses.
            error = "";
            // Unlocking is refused outside the termin window unless the user has the
            // Odemknout_hodnoceni_mimo_termin right. Inside the window, or with open bounds, it
            // goes ahead without that check.
            if (zamknuto == 0)
            {
                DateTime? dTerminOd, dTerminDo;
                GetTermin(idp, out dTerminOd, out dTerminDo);
                if ((dTerminOd.HasValue && dTerminOd.Value > DateTime.Now.Date) ||
                    (dTerminDo.HasValue && dTerminDo.Value < DateTime.Now.Date))
                {
                    if (PravaAkce.PristupPovolen((int)Akce.Odemknout_hodnoceni_mimo_termin) == false)
                    {
                        error = ReadGlobalResource.ZmenaTextu("[%Nemáte právo odemknout hodnocení mimo termín.%]");
                        return false;
                    }
                }
            }
            else if (zamknuto == 1)
            {
                // kontrola uplnosti hodnoceni a vyjimek na prijemce odmen
                if (KontrolaUplnostiHodnoceni(idp, out error) == false)
                    return false;
            }

            // Reached after the checks have passed. Values other than 0 and 1 skip both checks and
            // are written as given.
            SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_hla SET zamknuto = " + zamknuto.ToString() + " WHERE id = " + idp.ToString(), true);
            return true;
        }

        /// <summary>
        /// Metoda zjistí stav hodnocení.
        /// </summary>
        /// <param name="idp">ID hodnocení</param>
        /// <returns>True - hodnocení je zamčeno, False - hodnocení je odemčeno</returns>
        public static bool GetZamknuto(int idp)
        {
            // Parameterised query on the header id. The inner join means a header without an
            // action returns no row, which gives false below.
            string sql = "SELECT h.zamknuto, a.termin_od, a.termin_do FROM hz_hod_hla h INNER JOIN hz_akce_plan a ON a.id = h.id_ha WHERE h.id = @idp";
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("idp", DbType.Int32, idp)
            };
            DataTable dtlocked = SqlPrikaz.ExecuteCommand(sql, ref pp);
            if (dtlocked.Rows.Count > 0)
            {
                // A null zamknuto counts as 0.
                int intlocked = GetNullOrData.GetInt32(dtlocked.Rows[0]["zamknuto"], 0);
                DateTime? dTerminOd = GetNullOrData.GetDateTime(dtlocked.Rows[0]["termin_od"]);
                DateTime? dTerminDo = GetNullOrData.GetDateTime(dtlocked.Rows[0]["termin_do"]);
                // An unlocked record counts as unlocked only while today falls inside the termin
                // window, where a null bound is open. For example, termin_od tomorrow with
                // zamknuto 0 returns true, and zamknuto 1 returns true whatever the dates.
                if (intlocked != 1)
                {
                    if ((dTerminOd == null || dTerminOd <= DateTime.Now.Date) &&
                       (dTerminDo == null || dTerminDo >= DateTime.Now.Date))
                    {
                        return false;
                    }
                }
                return true;

            }
            // No matching row is reported as unlocked.
            return false;
        }
    }

}
