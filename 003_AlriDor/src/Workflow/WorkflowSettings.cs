/*
 * Builds DataTables for setting up workflow phases, states and their transition conditions, plus
 * fixed lookup lists of recipient codes and system states. Request classes are found by reflection
 * from the name AlriDor.Pozadavky.Pozadavek plus a type code. Their public members marked
 * WFPropertyAttribute become template expressions and actions. Their PropertiesUN,
 * PropertiesUNGetAll and PropertiesAkce members supply property rows and action lists.
 * GetPodminkyAvychozi loads a state and passes it to PodminkyAvychoziToDataTable, which counts
 * actions through GetAkce(object) and splits the stored action and recipient strings into numbered
 * columns, while AdresatParova and AdresatValidateExp search the two recipient lists; every method
 * is static and no state is shared, so calls need no order.
 */
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AlriDor.Workflow
{
    /// <summary>
    /// The class has no fields, so each method builds its result only from its arguments,
    /// reflection on request classes and database queries.
    /// </summary>
    [AuthorAttribute("JN", "2012-04-02")]
    public class WorkflowSettings
    {
        /// <summary>
        /// Returns two tables through out parameters. dt_faze holds one row describing the phase.
        /// dt_ui_prop_val holds one row per row of the request's PropertiesUNGetAll table, with the
        /// phase's four UI setting values looked up for that property. typ is written into dt_faze
        /// and also selects the request class, so it must name an existing class.
        /// </summary>
        public static void FazeToDataTable(string typ, Str_workfl_faze fz, out DataTable dt_faze, out DataTable dt_ui_prop_val)
        {
            dt_faze = new DataTable("dt_faze");
            dt_faze.Columns.Add("typ", typeof(string));
            dt_faze.Columns.Add("faze", typeof(string));
            dt_faze.Columns.Add("popis", typeof(string));
            dt_faze.Columns.Add("id_sablony", typeof(int));
            DataRow r = dt_faze.NewRow();
            r["typ"] = typ;
            r["faze"] = fz.faze;
            r["popis"] = fz.popis;
            // A null id_sablony leaves the column at DBNull, because a new row starts with DBNull
            // in every column that has no default value.
            if (fz.id_sablony != null)
            {
                r["id_sablony"] = fz.id_sablony;
            }
            dt_faze.Rows.Add(r);

            // The request class is found by name, AlriDor.Pozadavky.Pozadavek plus typ, and needs
            // a public parameterless constructor. An unknown typ makes GetType return null, and
            // then CreateInstance throws.
            Type myType = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
            Object myObject = Activator.CreateInstance(myType);
            // PropertiesUNGetAll is called without arguments on a fresh instance. Its result must
            // be a DataTable with the columns polozka, vlastnost and hodnoty, because the loop
            // below reads them by name.
            DataTable properities = (DataTable)myType.InvokeMember(
                            "PropertiesUNGetAll",
                            BindingFlags.Public
                            | BindingFlags.Instance
                            | BindingFlags.InvokeMethod,
                            null, myObject, null);
            // hodnoty is copied unchanged from the source row, while the four hodnota_ columns
            // receive the values found in ui_adresat, ui_spravce, ui_vydavat and ui_ostatni, in
            // that order.
            dt_ui_prop_val = new DataTable();
            dt_ui_prop_val.Columns.Add("polozka", typeof(string));
            dt_ui_prop_val.Columns.Add("vlastnost", typeof(string));
            dt_ui_prop_val.Columns.Add("hodnoty", typeof(string));
            dt_ui_prop_val.Columns.Add("hodnota_adr", typeof(string));
            dt_ui_prop_val.Columns.Add("hodnota_spr", typeof(string));
            dt_ui_prop_val.Columns.Add("hodnota_vyd", typeof(string));
            dt_ui_prop_val.Columns.Add("hodnota_ost", typeof(string));
            // Each source row becomes exactly one output row, so the two tables keep the same row
            // count and order.
            for (int i = 0; i < properities.Rows.Count; i++)
            {
                DataRow row = dt_ui_prop_val.NewRow();
                row["polozka"] = properities.Rows[i]["polozka"];
                row["vlastnost"] = properities.Rows[i]["vlastnost"];
                row["hodnoty"] = properities.Rows[i]["hodnoty"];

                // polozka and vlastnost are cast straight to string, so every source row must
                // carry non-null text there; DBNull would make the cast throw
                // InvalidCastException.
                string polozka = (string)row["polozka"];
                string vlastnost = (string)row["vlastnost"];
                string spec_typ = "";
                // A prefix before the first dot is split off as spec_typ: for "X.y" spec_typ is
                // "X" and polozka "y", and for "a.b.c" only "a" goes, leaving "b.c". With no dot,
                // or a dot at position 0, spec_typ stays empty and polozka is kept whole.
                if (polozka.IndexOf('.') > 0)
                {
                    spec_typ = polozka.Substring(0, polozka.IndexOf('.'));
                    polozka = polozka.Substring(polozka.IndexOf('.') + 1);
                }
                // WorkflUISettings.GetValue receives the same spec_typ, polozka and vlastnost each
                // time; only the UI setting of the phase changes between the four calls.
                string l_value = WorkflUISettings.GetValue(fz.ui_adresat, spec_typ, polozka, vlastnost);
                row["hodnota_adr"] = l_value;
                l_value = WorkflUISettings.GetValue(fz.ui_spravce, spec_typ, polozka, vlastnost);
                row["hodnota_spr"] = l_value;
                l_value = WorkflUISettings.GetValue(fz.ui_vydavat, spec_typ, polozka, vlastnost);
                row["hodnota_vyd"] = l_value;
                l_value = WorkflUISettings.GetValue(fz.ui_ostatni, spec_typ, polozka, vlastnost);
                row["hodnota_ost"] = l_value;

                dt_ui_prop_val.Rows.Add(row);
            }
        }

        /// <summary>
        /// Builds the state grid for a request type. Each item of a_stavy gives one row with its
        /// access letters expanded into four flags, its first e-mail note and a flag telling
        /// whether any process record uses the state. Five blank rows follow for new states.
        /// </summary>
        public static DataTable StavyToDataTable(string typ, List<Str_workfl_stavy> a_stavy)
        {
            DataTable dt_stavy = new DataTable();
            dt_stavy.Columns.Add("id_master", typeof(int));
            dt_stavy.Columns.Add("faze", typeof(int));
            dt_stavy.Columns.Add("stav", typeof(string));
            dt_stavy.Columns.Add("popis", typeof(string));
            dt_stavy.Columns.Add("sys_stav2", typeof(bool));
            dt_stavy.Columns.Add("sys_stav_as", typeof(bool));
            dt_stavy.Columns.Add("pristup", typeof(string));
            dt_stavy.Columns.Add("pristup_a", typeof(bool));
            dt_stavy.Columns.Add("pristup_s", typeof(bool));
            dt_stavy.Columns.Add("pristup_v", typeof(bool));
            dt_stavy.Columns.Add("pristup_o", typeof(bool));
            dt_stavy.Columns.Add("email_hlavicka", typeof(string));
            dt_stavy.Columns.Add("email_text", typeof(string));
            dt_stavy.Columns.Add("zprava", typeof(string));
            dt_stavy.Columns.Add("nepouzit", typeof(bool));
            // An empty or null typ returns the bare schema with no rows at all, not even the blank
            // ones, and runs no database query.
            if (string.IsNullOrEmpty(typ)) return dt_stavy;
            foreach (var stav_item in a_stavy)
            {
                // Rows.Add() with no values appends the row at once, so it is already in the table
                // while its columns are filled.
                DataRow row = dt_stavy.Rows.Add();
                row["id_master"] = stav_item.id_master;
                row["faze"] = stav_item.faze;
                row["stav"] = stav_item.stav;
                row["popis"] = stav_item.popis;
                row["sys_stav2"] = stav_item.sys_stav2;
                row["sys_stav_as"] = stav_item.sys_stav_as;
                row["pristup"] = stav_item.pristup;
                // Each flag tests whether pristup contains the letter as a substring. pristup "as"
                // gives pristup_a and pristup_s true and pristup_v and pristup_o false. A null
                // pristup gives all four false.
                row["pristup_a"] = (stav_item.pristup == null ? false : stav_item.pristup.Contains("a") ? true : false);
                row["pristup_s"] = (stav_item.pristup == null ? false : stav_item.pristup.Contains("s") ? true : false);
                row["pristup_v"] = (stav_item.pristup == null ? false : stav_item.pristup.Contains("v") ? true : false);
                row["pristup_o"] = (stav_item.pristup == null ? false : stav_item.pristup.Contains("o") ? true : false);
                var email = stav_item.email_pozn;
                // Only the first entry of email_pozn is shown, and only if both its key and value
                // are non-empty; otherwise both columns are DBNull, even when a later entry has
                // text.
                if (email != null && email.Count > 0 && !string.IsNullOrEmpty(email[0].Key) && !string.IsNullOrEmpty(email[0].Value))
                {
                    row["email_hlavicka"] = email[0].Key;
                    row["email_text"] = email[0].Value;
                }
                else
                {
                    row["email_hlavicka"] = DBNull.Value;
                    row["email_text"] = DBNull.Value;
                }
                // An empty zprava is stored as DBNull, so an empty message and a missing one look
                // the same in the grid.
                if (string.IsNullOrEmpty(stav_item.zprava))
                    row["zprava"] = DBNull.Value;
                else
                    row["zprava"] = stav_item.zprava;
                // One query per state looks for the highest workfl_proc id whose header row in
                // workfl_hl has this typ and whose stav equals this state. nepouzit is true when
                // that scalar comes back null, as SQL max gives when no row matches. typ and stav
                // are written into the SQL text through SqlPrikaz.ValueToString.
                row["nepouzit"] = SqlPrikaz.ExecuteScalarInt32("select max(p.id) from workfl_proc p, workfl_hl h where p.id_poz=h.id_poz and h.typ=" + SqlPrikaz.ValueToString(typ) + " and p.stav=" + SqlPrikaz.ValueToString(stav_item.stav)) == null;
            }
            // dat prazdne radky na konec 
            for (int i = 0; i < 5; i++)
            {
                // Blank rows set every boolean column to false rather than DBNull and mark
                // nepouzit true, so a state typed into them starts as unused with no access
                // letters.
                DataRow row = dt_stavy.Rows.Add();
                row["id_master"] = DBNull.Value;
                row["faze"] = DBNull.Value;
                row["stav"] = DBNull.Value;
                row["popis"] = DBNull.Value;
                row["sys_stav2"] = false;
                row["sys_stav_as"] = false;
                row["pristup"] = DBNull.Value;
                row["pristup_a"] = false;
                row["pristup_s"] = false;
                row["pristup_v"] = false;
                row["pristup_o"] = false;
                row["email_hlavicka"] = DBNull.Value;
                row["email_text"] = DBNull.Value;
                row["zprava"] = DBNull.Value;
                row["nepouzit"] = true;
            }
            return dt_stavy;
        }

        /// <summary>
        /// Builds the condition grid for one state. Row 0 is the state's default transition, with
        /// poradi 99 and vyraz "(výchozí)". One row follows per entry of str_stav.podminky, then
        /// ten blank rows numbered after the highest poradi. A final pass over every row fills the
        /// numbered akce, adresat and oznam columns from the combined strings.
        /// </summary>
        public static DataTable PodminkyAvychoziToDataTable(string typ, int faze, Str_workfl_stavy str_stav)
        {
            DataTable dt_podm_avych = new DataTable();
            dt_podm_avych.Columns.Add("id_master", typeof(int));
            dt_podm_avych.Columns.Add("faze", typeof(int));
            dt_podm_avych.Columns.Add("id", typeof(int));
            dt_podm_avych.Columns.Add("poradi", typeof(int));
            dt_podm_avych.Columns.Add("vyraz", typeof(string));
            dt_podm_avych.Columns.Add("validace", typeof(string));
            dt_podm_avych.Columns.Add("validace1", typeof(string));
            dt_podm_avych.Columns.Add("validace2", typeof(string));
            dt_podm_avych.Columns.Add("validace3", typeof(string));
            dt_podm_avych.Columns.Add("akce", typeof(string));
            dt_podm_avych.Columns.Add("akce1", typeof(string));
            dt_podm_avych.Columns.Add("akce2", typeof(string));
            dt_podm_avych.Columns.Add("akce3", typeof(string));
            dt_podm_avych.Columns.Add("akce4", typeof(string));
            dt_podm_avych.Columns.Add("akce5", typeof(string));
            dt_podm_avych.Columns.Add("akcevisible1", typeof(bool));
            dt_podm_avych.Columns.Add("akcevisible2", typeof(bool));
            dt_podm_avych.Columns.Add("akcevisible3", typeof(bool));
            dt_podm_avych.Columns.Add("akcevisible4", typeof(bool));
            dt_podm_avych.Columns.Add("akcevisible5", typeof(bool));
            dt_podm_avych.Columns.Add("akcevisible", typeof(bool));

            dt_podm_avych.Columns.Add("sys_stav", typeof(string));
            dt_podm_avych.Columns.Add("next_faze", typeof(int));
            dt_podm_avych.Columns.Add("adresat", typeof(string));
            dt_podm_avych.Columns.Add("adresat1", typeof(string));
            dt_podm_avych.Columns.Add("adresat2", typeof(string));
            dt_podm_avych.Columns.Add("adresat3", typeof(string));
            dt_podm_avych.Columns.Add("adresat4", typeof(string));
            dt_podm_avych.Columns.Add("adresat5", typeof(string));
            dt_podm_avych.Columns.Add("adresathodn1", typeof(string));
            dt_podm_avych.Columns.Add("adresathodn2", typeof(string));
            dt_podm_avych.Columns.Add("adresathodn3", typeof(string));
            dt_podm_avych.Columns.Add("adresathodn4", typeof(string));
            dt_podm_avych.Columns.Add("adresathodn5", typeof(string));
            dt_podm_avych.Columns.Add("oznam", typeof(string));
            dt_podm_avych.Columns.Add("oznam1", typeof(string));
            dt_podm_avych.Columns.Add("oznamhodn1", typeof(string));
            dt_podm_avych.Columns.Add("oznam2", typeof(string));
            dt_podm_avych.Columns.Add("oznamhodn2", typeof(string));
            dt_podm_avych.Columns.Add("oznam3", typeof(string));
            dt_podm_avych.Columns.Add("oznamhodn3", typeof(string));
            dt_podm_avych.Columns.Add("oznam4", typeof(string));
            dt_podm_avych.Columns.Add("oznamhodn4", typeof(string));
            dt_podm_avych.Columns.Add("oznam5", typeof(string));
            dt_podm_avych.Columns.Add("oznamhodn5", typeof(string));

            // Three is the action count used when typ is empty; it then only decides the
            // visibility flags of the single blank row that is returned.
            int akce_pocet = 3;
            // This first row is added before the typ check, so an empty typ still yields one row
            // whose data columns are all DBNull.
            DataRow row = dt_podm_avych.Rows.Add();
            if (!string.IsNullOrEmpty(typ))
            {
                Type myType = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
                Object myObject = Activator.CreateInstance(myType);
                // The number of actions the request type offers decides, in the final pass, how
                // many akcevisible columns are true (at most five) and whether akcevisible is
                // true, which happens only when the count is zero.
                akce_pocet = GetAkce(myObject).Count;
                // The default row takes id_master from the type code and faze from the argument,
                // while condition and blank rows copy str_stav.id_master and str_stav.faze.
                int id_master = WorkflowMaster.GetIdProTyp(typ);
                row["id_master"] = id_master;
                row["faze"] = faze;
                row["poradi"] = 99;
                row["vyraz"] = "(výchozí)";
                row["id"] = str_stav.id;
                // Null fields of the state leave their columns DBNull, which the final pass reads
                // as empty action and recipient lists.
                if (str_stav.sys_stav != null) row["sys_stav"] = str_stav.sys_stav;
                if (str_stav.validace != null)
                {
                    // Bracketed validation text holds at most three parts, since only validace1 to
                    // validace3 exist. "[a][b][c]" splits on "][" into "[a", "b" and "c]", the
                    // leftover brackets are removed, and the columns get "a", "b" and "c". Text
                    // without "[" goes whole into validace1.
                    if (str_stav.validace.Contains("["))
                    {
                        string[] parts = str_stav.validace.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < parts.Length; j++)
                        {
                            parts[j] = parts[j].Replace("[", "").Replace("]", "");
                            row["validace" + (j + 1)] = parts[j];
                        }
                    }
                    else
                        row["validace1"] = str_stav.validace;
                }
                if (str_stav.akce != null) row["akce"] = str_stav.akce;
                if (str_stav.adresat != null) row["adresat"] = str_stav.adresat;
                if (str_stav.next_faze != null) row["next_faze"] = str_stav.next_faze;
                if (str_stav.oznam != null) row["oznam"] = str_stav.oznam;

                // max_pord tracks the highest poradi among the conditions, so the blank rows
                // continue the numbering; the default row's 99 is not counted. With conditions
                // numbered 1, 2 and 5 the blank rows get 6 to 15, and with none they get 1 to 10.
                short max_pord = 0;
                if (str_stav.podminky != null)
                {
                    foreach (Str_workfl_stavy_podm podminka in str_stav.podminky)
                    {
                        // Rows keep insertion order, so the default row stays first whatever
                        // numbers the conditions carry; nothing here sorts them.
                        if (max_pord < podminka.poradi) max_pord = podminka.poradi;
                        row = dt_podm_avych.Rows.Add();
                        row["id_master"] = str_stav.id_master;
                        row["faze"] = str_stav.faze;
                        row["id"] = str_stav.id;
                        row["poradi"] = podminka.poradi;
                        row["vyraz"] = podminka.vyraz;
                        if (podminka.sys_stav != null) row["sys_stav"] = podminka.sys_stav;
                        if (podminka.validace != null)
                        {
                            // Same splitting rule as for the default row: bracketed parts fill
                            // validace1 to validace3 and plain text fills validace1.
                            if (podminka.validace.Contains("["))
                            {
                                string[] parts = podminka.validace.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries);
                                for (int j = 0; j < parts.Length; j++)
                                {
                                    parts[j] = parts[j].Replace("[", "").Replace("]", "");
                                    row["validace" + (j + 1)] = parts[j];
                                }
                            }
                            else
                                row["validace1"] = podminka.validace;
                        }
                        if (podminka.akce != null) row["akce"] = podminka.akce;
                        if (podminka.adresat != null) row["adresat"] = podminka.adresat;
                        row["next_faze"] = podminka.next_faze;
                        if (podminka.oznam != null) row["oznam"] = podminka.oznam;
                    }
                }
                // dat prazdne radky pro vkladani
                for (int i = 0; i < 10; i++)
                {
                    // Blank rows carry only id_master, faze and poradi, and their id is left
                    // DBNull.
                    max_pord++;
                    row = dt_podm_avych.Rows.Add();
                    row["id_master"] = str_stav.id_master;
                    row["faze"] = str_stav.faze;
                    row["poradi"] = max_pord;
                }
            }
            // This pass covers every row, including the default and blank rows, and works only
            // from the combined akce, adresat and oznam strings already stored in each row.
            for (int irow = 0; irow < dt_podm_avych.Rows.Count; irow++)
            {
                string akce = dt_podm_avych.Rows[irow]["akce"].ToString();
                // All five numbered slots are reset first, so slots beyond the parsed entries end
                // up as empty strings rather than DBNull.
                for (int j = 0; j < 5; j++)
                {
                    dt_podm_avych.Rows[irow]["akcevisible" + (j + 1)] = false;
                    dt_podm_avych.Rows[irow]["akce" + (j + 1)] = "";
                    dt_podm_avych.Rows[irow]["adresat" + (j + 1)] = "";
                    dt_podm_avych.Rows[irow]["adresathodn" + (j + 1)] = "";
                }
                // With akce_pocet 7 the flags akcevisible1 to akcevisible5 become true, with 2
                // only the first two do, and with 0 none do, while akcevisible is set true
                // instead.
                for (int j = 0; j < Math.Min(akce_pocet, 5); j++)
                {
                    dt_podm_avych.Rows[irow]["akcevisible" + (j + 1)] = true;
                }
                dt_podm_avych.Rows[irow]["akcevisible"] = (akce_pocet == 0);
                List<string> used_akce = new List<string>();
                // ParsujAkce turns the stored text into a list, and entry j fills slot j+1 as
                // "Typ:Akce". A repeated Akce text is skipped but keeps its index, so A, A, B
                // fills akce1 and akce3 and leaves akce2 empty. Only five slots exist, so the list
                // must hold at most five entries.
                List<Str_workfl_akce> lst = WorkflowAkce.ParsujAkce(akce);
                for (int j = 0; j < lst.Count; j++)
                {
                    if (!used_akce.Contains(lst[j].Akce))
                    {
                        dt_podm_avych.Rows[irow]["akce" + (j + 1)] = lst[j].Typ.ToString() + ":" + lst[j].Akce;
                        used_akce.Add(lst[j].Akce);
                    }
                }

                // A DBNull column gives an empty string through ToString, so blank rows parse to
                // no recipients.
                string adresat = dt_podm_avych.Rows[irow]["adresat"].ToString();
                if (adresat == null) adresat = "";
                adresat = adresat.Trim();
                // Each parsed recipient puts its Vlastnost into adresatN and its Hodnota into
                // adresathodnN, in list order. At most five pairs fit the columns.
                List<Str_workfl_adresat> adr_lst = WorkflAdresat.NactiHodnotu(adresat);     // vsechny adresaty
                for (int j = 0; j < adr_lst.Count; j++)
                {
                    dt_podm_avych.Rows[irow]["adresat" + (j + 1)] = adr_lst[j].Vlastnost;
                    dt_podm_avych.Rows[irow]["adresathodn" + (j + 1)] = adr_lst[j].Hodnota;
                }
                string oznam = dt_podm_avych.Rows[irow]["oznam"].ToString();
                if (oznam == null) oznam = "";
                oznam = oznam.Trim();
                // The notification string is parsed the same way and fills the oznamN and
                // oznamhodnN pairs.
                adr_lst = WorkflAdresat.NactiHodnotu(oznam);     // vsechny adresaty
                for (int j = 0; j < adr_lst.Count; j++)
                {
                    dt_podm_avych.Rows[irow]["oznam" + (j + 1)] = adr_lst[j].Vlastnost;
                    dt_podm_avych.Rows[irow]["oznamhodn" + (j + 1)] = adr_lst[j].Hodnota;
                }
            }
            return dt_podm_avych;
        }

        /// <summary>
        /// Loads the states of the phase for the master id of typ and takes the first whose stav
        /// equals the argument by ordinal string comparison. When none matches, a freshly
        /// constructed Str_workfl_stavy is passed on, so the default row holds whatever that new
        /// object carries.
        /// </summary>
        public static DataTable GetPodminkyAvychozi(string typ, int faze, string stav)
        {
            workfl_stavy wfl = new workfl_stavy(WorkflowMaster.GetIdProTyp(typ), faze);
            Str_workfl_stavy str_stav = new Str_workfl_stavy();
            foreach (Str_workfl_stavy s in wfl.Stavy)
            {
                if (s.stav == stav)
                {
                    str_stav = s;
                    break;
                }
            }
            return PodminkyAvychoziToDataTable(typ, faze, str_stav);
        }


        /// <summary>
        /// Returns the allowed values of one property as a single-column table whose first row is
        /// an empty string. PropertiesUN is called with typ, faze and spec_adres, and every row
        /// matching both polozka and vlastnost adds its hodnoty split on '/' and trimmed, so "a /
        /// b" adds "a" and "b". Several matching rows all append, and an empty typ returns just the
        /// empty row.
        /// </summary>
        public static DataTable GetPropertiesUN(string typ, int faze, string spec_adres, string polozka, string vlastnost)
        {
            DataTable dt_props = new DataTable();
            dt_props.Columns.Add("hodnota", typeof(string));
            DataRow row = dt_props.Rows.Add();
            row["hodnota"] = "";
            if (string.IsNullOrEmpty(typ)) return dt_props;
            Type myType = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
            Object myObject = Activator.CreateInstance(myType);
            DataTable properities = (DataTable)myType.InvokeMember(
                            "PropertiesUN",
                            BindingFlags.Public
                            | BindingFlags.Instance
                            | BindingFlags.InvokeMethod,
                            null, myObject, new object[] { typ, faze, spec_adres });
            for (int i = 0; i < properities.Rows.Count; i++)
            {
                if (properities.Rows[i]["polozka"].ToString() == polozka && properities.Rows[i]["vlastnost"].ToString() == vlastnost)
                {
                    string[] hodnoty = properities.Rows[i]["hodnoty"].ToString().Split('/');
                    for (int j = 0; j < hodnoty.Length; j++)
                    {
                        row = dt_props.Rows.Add();
                        row["hodnota"] = hodnoty[j].Trim();
                    }
                }
            }
            return dt_props;
        }

        /// <summary>
        /// Maps a type's short Name to the literal written into generated expressions. String gives
        /// 'XXXX', Int16 and Int32 give 0, Decimal gives 0.0, Boolean gives true, DateTime gives
        /// the text DateTime.Today, and anything else gives X. Only Name is compared, so a nullable
        /// int, whose Name is Nullable`1, gets X.
        /// </summary>
        public static string _defaultValue(Type valueType)
        {
            switch(valueType.Name)
            {
                case "String": return "'XXXX'";
                case "Integer":
                case "Int16":
                case "Int32":
                case "Short":
                    return "0";
                case "Decimal": return "0.0";
                case "Boolean": return "true";
                case "DateTime": return "DateTime.Today";
                default: return "X";
            }
        }

        /// <summary>
        /// Lists template conditions for a request type. A blank first row comes first, then one
        /// row per public property and one per non-void public method marked WFPropertyAttribute.
        /// Each row holds a comparison against the _defaultValue placeholder and a matching
        /// validation text. typ must name an existing class, since the Type is used straight away.
        /// </summary>
        public static DataTable GetWFProperties(string typ)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("vyraz", typeof(string));
            dt.Columns.Add("vyraz_validace", typeof(string));
            DataRow row = dt.Rows.Add();
            row["nazev"] = "";
            row["vyraz"] = "";
            row["vyraz_validace"] = "";
            Type myType = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
            var properties = from prop in myType.GetProperties()
                             where Attribute.IsDefined(prop, typeof(WFPropertyAttribute))
                             select prop;
            foreach (PropertyInfo prop in properties)
            {
                row = dt.Rows.Add();
                row["nazev"] = prop.Name;
                // Vydavatel is always compared with 0, whatever its declared type.
                if (prop.Name == "Vydavatel")
                    row["vyraz"] = "poz." + prop.Name + "==0";
                else
                    row["vyraz"] = "poz." + prop.Name + "==" + _defaultValue(prop.PropertyType);
                // The validation text is the expression, a '|' and a message built from the
                // expression without "poz." and with DateTime.Today shown as Dnes. A Decimal
                // property Cena gives vyraz "poz.Cena==0.0" and vyraz_validace
                // "poz.Cena==0.0|Nesplněna podmínka Cena==0.0".
                row["vyraz_validace"] = row["vyraz"]?.ToString() + "|Nesplněna podmínka " + ((string)row["vyraz"]).Replace("poz.","").Replace("DateTime.Today","Dnes");
            }
            var methods = from met in myType.GetMethods()
                          where Attribute.IsDefined(met, typeof(WFPropertyAttribute))
                          where met.ReturnType != typeof(void)
                          select met;
            foreach (MethodInfo met in methods)
            {
                row = dt.Rows.Add();
                row["nazev"] = met.Name;
                row["vyraz"] = "poz." + met.Name + "(";
                var parameters = met.GetParameters();
                string spr = "";
                foreach (var par in parameters)
                {
                    row["vyraz"] = row["vyraz"]?.ToString() + spr;
                    string da = _defaultValue(par.ParameterType);
                    string type_s = par.ParameterType.ToString().Replace("System.", "");
                    row["vyraz"] = row["vyraz"]?.ToString() + "/*" + type_s + " " + par.Name + "*/ " + da;
                    spr = ",";
                }
                row["vyraz"] = row["vyraz"]?.ToString() + ")==" + _defaultValue(met.ReturnType);
                row["vyraz_validace"] = row["vyraz"]?.ToString() + "|Nesplněna podmínka " + ((string)row["vyraz"]).Replace("poz.", "").Replace("DateTime.Today", "Dnes");
            }
            // Sorting goes through DefaultView.ToTable, which returns a new table ordered by
            // vyraz; the blank row's empty string sorts first.
            dt.DefaultView.Sort = "vyraz ASC";
            dt = dt.DefaultView.ToTable();
            return dt;
        }

        /// <summary>
        /// Collects the actions a request object offers. It starts from the list returned by the
        /// object's PropertiesAkce property getter, then adds one assignment per writable
        /// WFPropertyAttribute property and one call per void WFPropertyAttribute method. The new
        /// entries are appended to the very list PropertiesAkce returned, and each of them gets Typ
        /// prop.
        /// </summary>
        public static List<Str_workfl_akce> GetAkce(object pozadavek)
        {
            var myType = pozadavek.GetType();
            List<Str_workfl_akce> lst = (List<Str_workfl_akce>)myType.InvokeMember("PropertiesAkce",
                BindingFlags.Public | BindingFlags.Instance| BindingFlags.GetProperty,
                null,pozadavek, new object[] { } );
            var props = from prop in myType.GetProperties()
                        where Attribute.IsDefined(prop, typeof(WFPropertyAttribute))
                        where prop.CanWrite
                        select prop;
            foreach (PropertyInfo prop in props)
            {
                // A writable String property Stav gives "poz.Stav='XXXX'".
                string akce = "poz." + prop.Name + "=" + _defaultValue(prop.PropertyType);
                lst.Add(new Str_workfl_akce { Akce = akce, Typ= Workfl_akce_typy.prop});
            }
            var methods = from met in myType.GetMethods()
                          where Attribute.IsDefined(met, typeof(WFPropertyAttribute))
                          where met.ReturnType == typeof(void)
                          select met;
            foreach (MethodInfo met in methods)
            {
                string akce = (Attribute.IsDefined(met, typeof(WFPropertyAttributeParalelNadriz))? "": "poz.") + met.Name + "(";
                var parameters = met.GetParameters();
                string spr = "";
                foreach (var par in parameters)
                {
                    akce += spr;
                    string type_s = par.ParameterType.ToString().Replace("System.", "");
                    akce = akce + "/*" + type_s + " " + par.Name + "*/ " + _defaultValue(par.ParameterType);
                    spr = ",";
                }
                akce += ")";
                lst.Add(new Str_workfl_akce { Akce = akce, Typ = Workfl_akce_typy.prop });
            }
            return lst;
        }
        /// <summary>
        /// Returns the actions of a type as "Typ:Akce" strings behind a first row whose hodnota is
        /// DBNull. An empty typ returns the column with no rows at all.
        /// </summary>
        public static DataTable GetAkce(string typ)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("hodnota", typeof(string));
            if (string.IsNullOrEmpty(typ)) return dt;
            Type myType = Type.GetType("AlriDor.Pozadavky.Pozadavek" + typ);
            Object myObject = Activator.CreateInstance(myType);
            // This is the same list whose length sets akce_pocet in PodminkyAvychoziToDataTable,
            // so this table and that count come from one source.
            List<Str_workfl_akce> lst = GetAkce(myObject);

            DataRow row;
            dt.Rows.Add();
            foreach (Str_workfl_akce akce in lst)
            {
                row = dt.Rows.Add();
                row["hodnota"] = akce.Typ.ToString() + ":" + akce.Akce;
            }
            return dt;
        }

        /// <summary>
        /// Returns the fixed list of recipient codes, starting with an empty code. parova_polozka
        /// marks codes that need a paired value, and validate_exp holds a regular expression for
        /// that value where one is set. Rows that never set validate_exp leave it DBNull.
        /// </summary>
        public static DataTable GetAllAdresat()
        {
            DataTable dt_adr = new DataTable();
            dt_adr.Columns.Add("hodnota", typeof(string));
            dt_adr.Columns.Add("parova_polozka", typeof(bool));
            dt_adr.Columns.Add("validate_exp", typeof(string));
            DataRow row;
            row = dt_adr.Rows.Add();
            row["hodnota"] = "";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";

            row = dt_adr.Rows.Add();
            row["hodnota"] = "vyd";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";

            row = dt_adr.Rows.Add();
            row["hodnota"] = "!vyd";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";

            row = dt_adr.Rows.Add();
            row["hodnota"] = "pvyd";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";

            // id takes digits only, such as 42.
            row = dt_adr.Rows.Add();
            row["hodnota"] = "id";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";

            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";

            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd_res";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";

            row = dt_adr.Rows.Add();
            row["hodnota"] = "pstr";
            row["parova_polozka"] = true;
            row["validate_exp"] = "";

            // atribut needs digits, a colon and then a word character, such as 12:x.
            row = dt_adr.Rows.Add();
            row["hodnota"] = "atribut";
            row["parova_polozka"] = true;
            row["validate_exp"] = @"^[0-9]+\:\w";

            // vd_atr also accepts '!' in place of the colon, such as 12!x.
            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd_atr";
            row["parova_polozka"] = true;
            row["validate_exp"] = @"^[0-9]+[\:\!]\w";

            // Here oc accepts an optional leading minus, such as -5.
            row = dt_adr.Rows.Add();
            row["hodnota"] = "oc";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^-?[0-9]+$";
            row = dt_adr.Rows.Add();
            row["hodnota"] = "vyd_atrib_oc";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt_adr.Rows.Add();
            row["hodnota"] = "vyd_atrib_pm";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt_adr.Rows.Add();
            row["hodnota"] = "zpet";
            row["parova_polozka"] = false;
            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd_IdPracMista";
            row["parova_polozka"] = false;
            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd_NoveIdPracMista";
            row["parova_polozka"] = false;
            // Two more codes are added only when Zakaznik.IsCurrent returns true for the given
            // key, so the list's length and the positions of later rows depend on that check.
            if (Zakaznik.IsCurrent("RENVENOR_GROUP"))
            {
                row = dt_adr.Rows.Add();
                row["hodnota"] = "zprac_mzdy";
                row["parova_polozka"] = false;
                row = dt_adr.Rows.Add();
                row["hodnota"] = "zprac_pers";
                row["parova_polozka"] = false;
            }
            row = dt_adr.Rows.Add();
            row["hodnota"] = "np_res";
            row["parova_polozka"] = false;

            row = dt_adr.Rows.Add();
            row["hodnota"] = "oc_pr";
            row["parova_polozka"] = false;

            row = dt_adr.Rows.Add();
            row["hodnota"] = "npm";
            row["parova_polozka"] = false;

            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd_pr";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";
            row = dt_adr.Rows.Add();
            row["hodnota"] = "vd_pr_atr";
            row["parova_polozka"] = true;
            row["validate_exp"] = @"^[0-9]+[\:\!]\w";
            row = dt_adr.Rows.Add();
            row["hodnota"] = "pr_atrib_oc";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt_adr.Rows.Add();
            row["hodnota"] = "pr_atrib_pm";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            return dt_adr;
        }
        /// <summary>
        /// Returns the notification recipient list. It shares most codes with GetAllAdresat but
        /// lacks !vyd and pvyd, adds mail, and validates oc without a minus sign.
        /// </summary>
        public static DataTable GetAllOznameniKomu()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("hodnota", typeof(string));
            dt.Columns.Add("parova_polozka", typeof(bool));
            dt.Columns.Add("validate_exp", typeof(string));
            DataRow row;
            row = dt.Rows.Add();
            row["hodnota"] = "";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";
            row = dt.Rows.Add();
            row["hodnota"] = "oc";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt.Rows.Add();
            row["hodnota"] = "vyd";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";
            row = dt.Rows.Add();
            row["hodnota"] = "id";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt.Rows.Add();
            row["hodnota"] = "vd";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";
            row = dt.Rows.Add();
            row["hodnota"] = "vd_res";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";
            row = dt.Rows.Add();
            row["hodnota"] = "pstr";
            row["parova_polozka"] = true;
            row["validate_exp"] = "";
            row = dt.Rows.Add();
            row["hodnota"] = "atribut";
            row["parova_polozka"] = true;
            row["validate_exp"] = @"^[0-9]+\:\w";
            row = dt.Rows.Add();
            row["hodnota"] = "vyd_atrib_oc";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt.Rows.Add();
            row["hodnota"] = "vyd_atrib_pm";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt.Rows.Add();
            row["hodnota"] = "vd_atr";
            row["parova_polozka"] = true;
            row["validate_exp"] = @"^[0-9]+[\:\!]\w";
            row = dt.Rows.Add();
            row["hodnota"] = "zpet";
            row["parova_polozka"] = false;
            row = dt.Rows.Add();
            row["hodnota"] = "vd_IdPracMista";
            row["parova_polozka"] = false;
            row = dt.Rows.Add();
            row["hodnota"] = "vd_NoveIdPracMista";
            row["parova_polozka"] = false;
            if (Zakaznik.IsCurrent("RENVENOR_GROUP"))
            {
                row = dt.Rows.Add();
                row["hodnota"] = "zprac_mzdy";
                row["parova_polozka"] = false;
                row = dt.Rows.Add();
                row["hodnota"] = "zprac_pers";
                row["parova_polozka"] = false;

            }
            row = dt.Rows.Add();
            row["hodnota"] = "np_res";
            row["parova_polozka"] = false;

            row = dt.Rows.Add();
            row["hodnota"] = "oc_pr";
            row["parova_polozka"] = false;

            row = dt.Rows.Add();
            row["hodnota"] = "npm";
            row["parova_polozka"] = false;

            row = dt.Rows.Add();
            row["hodnota"] = "mail";
            row["parova_polozka"] = true;
            // mail takes an e-mail address: a local part of letters, digits, '_', '-' and '.', an
            // '@', then dotted domain labels ending in two to four letters or one to three digits.
            // A numeric form that opens with '[' is also matched.
            row["validate_exp"] = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})$";
            row = dt.Rows.Add();
            row["hodnota"] = "vd_pr";
            row["parova_polozka"] = false;
            row["validate_exp"] = "";
            row = dt.Rows.Add();
            row["hodnota"] = "vd_pr_atr";
            row["parova_polozka"] = true;
            row["validate_exp"] = @"^[0-9]+[\:\!]\w";
            row = dt.Rows.Add();
            row["hodnota"] = "pr_atrib_oc";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            row = dt.Rows.Add();
            row["hodnota"] = "pr_atrib_pm";
            row["parova_polozka"] = true;
            row["validate_exp"] = "^[0-9]+$";
            return dt;
        }
        /// <summary>
        /// Looks the code up in GetAllAdresat first and GetAllOznameniKomu second, and returns the
        /// first match's parova_polozka. An unknown code gives false. Both lists are rebuilt on
        /// every call.
        /// </summary>
        public static bool AdresatParova(string hodnota)
        {
            foreach(DataRow r in GetAllAdresat().Rows)
            {
                if ((string)r["hodnota"] == hodnota)
                    return Convert.ToBoolean(r["parova_polozka"]);
            }
            foreach (DataRow r in GetAllOznameniKomu().Rows)
            {
                if ((string)r["hodnota"] == hodnota)
                    return Convert.ToBoolean(r["parova_polozka"]);
            }
            return false;
        }
        /// <summary>
        /// Uses the same search order, so a code found in both lists gets the recipient list's
        /// regex: oc returns "^-?[0-9]+$", not the notification pattern without the minus. An
        /// unknown code returns an empty string.
        /// </summary>
        public static string AdresatValidateExp(string adr_typ)
        {
            foreach (DataRow r in GetAllAdresat().Rows)
            {
                if ((string)r["hodnota"] == adr_typ)
                    return (string)r["validate_exp"];
            }
            foreach (DataRow r in GetAllOznameniKomu().Rows)
            {
                if ((string)r["hodnota"] == adr_typ)
                    return (string)r["validate_exp"];
            }
            return "";
        }

        /// <summary>
        /// Returns the system state codes n, r, s and o with their display texts. The initializer's
        /// empty object array already adds a first row whose two columns stay DBNull, ahead of the
        /// codes.
        /// </summary>
        public static DataTable GetSysStavy()
        {
            DataTable dt1 = new DataTable() { Columns = { { "hodnota", typeof(string) }, { "text", typeof(string) } }, Rows = { new object[] { } } };
            DataRow row;
            row = dt1.Rows.Add();
            row["hodnota"] = "";
            row["text"] = "";
            row["hodnota"] = "n";
            row["text"] = "nový";
            row = dt1.Rows.Add();
            row["hodnota"] = "r";
            row["text"] = "běžící";
            row = dt1.Rows.Add();
            row["hodnota"] = "s";
            row["text"] = "konec-neúspěch";
            row = dt1.Rows.Add();
            row["hodnota"] = "o";
            row["text"] = "konec-úspěch";
            return dt1;
        }
    }
}
