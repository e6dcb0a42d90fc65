/*
 * Builds a report of written employee evaluations. Retrieve takes filter values from a data-bound
 * page and reuses the last result when its filters and columns still fit; otherwise it packs the
 * filters into RetrieveArgs for the base class. DataBind checks the filters and builds one SQL
 * query holding only the conditions that were given. It then copies each row the current user may
 * see into the report table, filling only the requested columns and looking up names through
 * static caches. cislEditor and cislPozadavek use the same filters to build the option lists of
 * editor statuses and evaluation items.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Security;
using AlriDor.PracovniMista;

namespace AlriDor.Sestavy
{
    [DataObject]
    public class DefSestavy_HodnSlovni : SestavaParent
    {
        public DefSestavy_HodnSlovni()
        {
            this.Nadpis = "Hodnocení zaměstnanců - hodnocení slovní";
        }

        /// <summary>
        /// Static, so every instance and every call share them: a person's full name or a workplace
        /// title is fetched once per key and then served from memory.
        /// </summary>
        static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
        static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();

        /// <summary>
        /// Each scalar cache appends the key to this SQL text, so the text must end just before the
        /// value being compared.
        /// </summary>
        static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
        static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");

        /// <summary>
        /// The one most recent report table, shared across all instances and users; its TableName
        /// holds the session key that Retrieve compares before handing the table back.
        /// </summary>
        static private DataTable zalSlovni;

        /// <summary>
        /// Checks a comma-separated ID list by parsing each trimmed part as a long and writing it
        /// back in invariant form, so " 12, 7" becomes "12,7". A null list gives null, and any part
        /// that is not an integer, including an empty one from "1,,2", throws ArgumentException.
        /// </summary>
        private static string SeznamId(string hodnoty)
        {
            if (hodnoty == null) return null;
            string[] casti = hodnoty.Split(',');
            for (int i = 0; i < casti.Length; i++)
            {
                long id;
                if (!long.TryParse(casti[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    throw new ArgumentException("ID hodnotící akce");
                casti[i] = id.ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(",", casti);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string sta_edt, string pozadavek,
            short hodnoceno, string columns)
        {
            // The key joins the current user's number, every filter and, after a comma, the column
            // list. A null int? prints as an empty string, so a missing division leaves two
            // underscores side by side.
            var sessionId = "sestavaslovni_" + Globals.OsCisloAktUserNeboZastupovany.ToString() + "_" + Id_ha + "_" + cis_divize.ToString() + "_" + skup_str.ToString() + "_" + str + "_" + os_cislo + "_" + sta_edt + "_" + pozadavek + "_" + hodnoceno.ToString() + "," + columns;

            if(zalSlovni != null)
            {
                // \w+ also matches underscores, so the first token runs from "sestavaslovni_" to
                // the first non-word character, usually the comma before the columns. Each later
                // token is one column name.
                Regex r = new Regex(@"\w+", RegexOptions.IgnoreCase);
                MatchCollection curCollection = r.Matches(zalSlovni.TableName);
                MatchCollection newCollection = r.Matches(sessionId);
                // The filter part must match exactly. For "sestavaslovni_42_7__S01_5_3_9_1,jmeno
                // text" the first token is everything before the comma.
                if(curCollection[0].Value == newCollection[0].Value)
                {
                    Boolean found = true;
                    // Every column asked for now must appear among the cached tokens. A cached
                    // table with jmeno, text and str therefore serves a request for just jmeno and
                    // text, but not the other way round.
                    for (int si = 1; si < newCollection.Count; si++)
                    {
                        Boolean foundInner = false;
                        foreach (Match curMatch in curCollection)
                        {
                            if (newCollection[si].Value == curMatch.Value)
                            {
                                foundInner = true;
                                break;
                            }
                        }
                        if(foundInner == false)
                        {
                            found = false;
                            break;
                        }
                    }
                    if(found == true)
                    {
                        return zalSlovni;
                    }
                }
            }
            // The DataBind override below reads these same RetrieveArgs slots back (for example,
            // OAS6 as the action IDs), so both methods must agree on which slot holds which
            // filter.
            RetrieveArgs a = new RetrieveArgs();
            a.OAS6 = Id_ha;
            a.Divize = cis_divize;
            a.SkupStred = skup_str;
            a.PracStr = str;
            a.OAS4 = os_cislo;
            a.OAS1 = sta_edt;
            a.OAS0 = pozadavek;
            a.OAI2 = hodnoceno;
            a.OAS5 = columns;
            DataTable table = Retrieve(a);
            // The key is stored as the table name so the next call can compare against it.
            table.TableName = sessionId;
            zalSlovni = table;
            return table;
        }

        /// <summary>
        /// Checks the filters from args, builds the query, and adds one row to Table for each
        /// record the row rights allow, with only the requested columns filled.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            string Id_ha = args.OAS6;
            int? cis_divize = args.Divize;
            int? skup_str = args.SkupStred;
            string str = args.PracStr;
            string os_cislo = args.OAS4;
            string sta_edt = args.OAS1;
            short hodnoceno = args.OAI2;
            string pozadavek = args.OAS0;

            // The values are checked and normalised before they are pasted into the SQL text
            // below. The action IDs also pass through SeznamId, so only integers reach the IN
            // list.
            Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            sta_edt = InputChecker.CeleCislo(sta_edt, "Statut editora");
            pozadavek = InputChecker.CeleCislo(pozadavek, "Požadavek");

            Regex r = new Regex(@"\w+", RegexOptions.IgnoreCase);
            // The requested column names become a lookup set. A null column string gives an empty
            // set, so every Visible check is false and the rows stay empty.
            Sloupec cols = new Sloupec(r.Matches(args.OAS5 == null ? "" : args.OAS5));

            // The reader is read by position: 0 os_cislo, 1 id_pracmista, 2 cis_divize, 3
            // skup_str, 4 center name, 5 action name, 6 editor status, 7 item meaning, 10 blob
            // text. Two columns are named nazev, which is why ordinals are used, and reordering
            // this list changes what each index reads.
            string sql = "SELECT h.os_cislo, h.id_pracmista, str.cis_divize, str.skup_str, str.nazev," +
                          " p.nazev, pri.status, c.vyznam, s.id_blobu, z.prijmeni, bl.informace, h.cislo_pom" +
                          " FROM hz_hod_hla h INNER JOIN hz_akce_plan p ON p.id = h.id_ha" +
                          " INNER JOIN hz_hod_slo s ON s.druh = 1 AND s.idp = h.id INNER JOIN hz_cis_slovni c ON c.cislo = s.pozadavek" +
                          " INNER JOIN hz_sab_slo sab ON sab.idp = p.id_sablona AND sab.pozadavek = s.pozadavek" +
                          " INNER JOIN hz_sez_sta_pri pri ON pri.cislo = sab.sta_edt" +
                          " INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo" +
                          " INNER JOIN stred str ON str.str = h.prac_str" +
                          " LEFT OUTER JOIN info_blob bl ON bl.id = s.id_blobu AND (bl.pouziti = " + (int)InfoBlobPouziti.SlovniHodnoceni + ") WHERE 1=1";
            // WHERE 1=1 lets each optional condition start with AND, and a null filter adds
            // nothing.
            if (Id_ha != null) sql += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null) sql += " AND str.cis_divize = " + cis_divize.ToString();
            if (skup_str != null) sql += " AND str.skup_str = " + skup_str.ToString();
            if (str != null) sql += " AND h.prac_str = '" + str + "'";
            if (os_cislo != null) sql += " AND h.os_cislo = " + os_cislo;
            if (sta_edt != null) sql += " AND sab.sta_edt = " + sta_edt;
            if (pozadavek != null) sql += " AND s.pozadavek = " + pozadavek;

            // 0 means no filter and 1 keeps only items that have text. Any other value keeps only
            // items without text, which includes those whose blob is missing or has a different
            // pouziti, because the LEFT JOIN leaves informace NULL in those cases.
            if (hodnoceno != 0)
            {
                if (hodnoceno == 1)
                {
                    sql += " AND bl.informace IS NOT NULL";
                }
                else
                {
                    sql += " AND bl.informace IS NULL";
                }
            }

            sql += " ORDER BY z.prijmeni, pri.status, c.vyznam";

            // Rows the row rights reject for this personal number and employment number are
            // skipped completely.
            RadkovePrava r_prava = Globals.RadkovePrava;
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    // -1 and 0 are the fallback values when the database field is NULL; -1 then
                    // means "no person" in the check below.
                    decimal oscis = GetNullOrData.GetDecimal(dr, 0, -1);
                    short cislpom = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
                    if (r_prava.OsCislo(oscis, cislpom))
                    {
                        DataRow row = Table.NewRow();
                        if (oscis != -1)
                        {

                            // Number, employment number and name are written together whenever
                            // either the number or the name column is requested.
                            if (cols.Visible("os_cislo") || cols.Visible("jmeno"))
                            {
                                row["os_cislo"] = oscis;
                                row["cislo_pom"] = cislpom;
                                row["jmeno"] = H_CeleJmena.Get(oscis);
                            }
                        }
                        if (cols.Visible("prac_misto"))
                        {
                            // Each lookup runs only when its column is visible, so hidden columns
                            // cost no cache or database call.
                            int id_pracmista = GetNullOrData.GetInt32(dr, 1, -1);
                            if (id_pracmista != -1)
                            {
                                row["prac_misto"] = H_CelyNazev.Get(id_pracmista);
                            }
                        }
                        if (cols.Visible("divize"))
                        {
                            int tmp = GetNullOrData.GetInt32(dr, 2, -1);
                            if (tmp != -1)
                            {
                                row["divize"] = H_divize.Get(tmp);
                            }
                        }
                        if (cols.Visible("skup_str"))
                        {
                            int tmp = GetNullOrData.GetInt32(dr, 3, -1);
                            if (tmp != -1)
                            {
                                row["skup_str"] = H_skup_str.Get(tmp);
                            }
                        }
                        if (cols.Visible("str"))
                        {
                            row["str"] = GetNullOrData.GetDbString(dr, 4);
                        }
                        if (cols.Visible("hod_akce"))
                        {
                            row["hod_akce"] = GetNullOrData.GetDbString(dr, 5);
                        }
                        if (cols.Visible("editor"))
                        {
                            row["editor"] = GetNullOrData.GetDbString(dr, 6);
                        }
                        if (cols.Visible("vyznam"))
                        {
                            row["vyznam"] = GetNullOrData.GetDbString(dr, 7);
                        }
                        if (cols.Visible("text"))
                        {
                            string tmp;
                            // Index 10 is bl.informace from the LEFT JOIN. When it is null, the
                            // text cell is left unset rather than formatted.
                            tmp = GetNullOrData.GetBlobString(dr, 10);
                            if (tmp != null)
                            {
                                row["text"] = F_String.FormatHtml(tmp);
                            }
                        }

                        // A row that passes the rights check is added even if every requested
                        // column came back empty.
                        Table.Rows.Add(row);
                    }
                }
                dr.Close();
            }
            return Table;
        }

        /// <summary>
        /// Declares the report's columns with their captions and types; DataBind fills cells under
        /// exactly these names.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce b = new SestavaSloupce()
            {
                { "os_cislo", "Os. číslo", typeof(decimal) },
                { "cislo_pom", "Č.p.", typeof(short) },
                { "jmeno", "Jméno", typeof(string) },
                { "prac_misto", "Prac. místo", typeof(string) },
                { "divize", "Divize", typeof(string) },
                { "skup_str", "Skup. str.", typeof(string) },
                { "str", "Středisko", typeof(string) },
                { "hod_akce", "Hodn. akce", typeof(string) },
                { "editor", "Editor", typeof(string) },
                { "vyznam", "Hodnocení", typeof(string) },
                { "text", "Text hodnocení", typeof(string) }
            };
            return b;
        }

        /// <summary>
        /// Lists the distinct editor statuses found under the given filters, for a drop-down. The
        /// first row has a DBNull cislo and stands for "no status filter".
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislEditor(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, short hodnoceno)
        {
            Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            
            string sql = "SELECT pri.cislo, pri.status" +
                " FROM hz_hod_hla h INNER JOIN hz_akce_plan p ON p.id = h.id_ha" +
                " INNER JOIN hz_hod_slo s ON s.druh = 1 AND s.idp = h.id INNER JOIN hz_cis_slovni c ON c.cislo = s.pozadavek" +
                " INNER JOIN hz_sab_slo sab ON sab.idp = p.id_sablona AND sab.pozadavek = s.pozadavek" +
                " INNER JOIN hz_sez_sta_pri pri ON pri.cislo = sab.sta_edt" +
                " INNER JOIN stred str ON str.str = h.prac_str WHERE 1=1";
            if (Id_ha != null) sql += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null) sql += " AND str.cis_divize = " + cis_divize.ToString();
            if (skup_str != null) sql += " AND str.skup_str = " + skup_str.ToString();
            if (str != null) sql += " AND h.prac_str = '" + str + "'";
            if (os_cislo != null) sql += " AND h.os_cislo = " + os_cislo;
            
            // GROUP BY collapses the many evaluation items that share one editor status into a
            // single option, sorted by its label.
            sql += " GROUP BY pri.cislo, pri.status ORDER BY pri.status";
            DataTable editor = new DataTable("editor");
            editor.Columns.Add("cislo", typeof(int));
            editor.Columns.Add("status", typeof(string));
            DataRow row1 = editor.NewRow();
            row1["cislo"] = DBNull.Value;
            row1["status"] = "---[%Všichni%]---";
            editor.Rows.Add(row1);
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    DataRow row = editor.NewRow();
                    row["cislo"] = GetNullOrData.GetDbInt32(dr, "cislo");
                    row["status"] = GetNullOrData.GetDbString(dr, "status");
                    editor.Rows.Add(row);
                }
            }
            return editor;
        }
        /// <summary>
        /// Lists the distinct evaluation items under the same filters as cislEditor plus the chosen
        /// editor status, so choosing an editor narrows this list. The first row, with a DBNull
        /// cislo, stands for "all items".
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislPozadavek(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, short hodnoceno, string sta_edt)
        {
            Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            sta_edt = InputChecker.CeleCislo(sta_edt, "Statut editora");

            string sql = "SELECT  c.cislo, c.vyznam" +
                " FROM hz_hod_hla h INNER JOIN hz_akce_plan p ON p.id = h.id_ha" +
                " INNER JOIN hz_hod_slo s ON s.druh = 1 AND s.idp = h.id INNER JOIN hz_cis_slovni c ON c.cislo = s.pozadavek" +
                " INNER JOIN hz_sab_slo sab ON sab.idp = p.id_sablona AND sab.pozadavek = s.pozadavek" +
                " INNER JOIN hz_sez_sta_pri pri ON pri.cislo = sab.sta_edt" +
                " INNER JOIN stred str ON str.str = h.prac_str WHERE 1=1";
            if (Id_ha != null) sql += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null) sql += " AND str.cis_divize = " + cis_divize.ToString();
            if (skup_str != null) sql += " AND str.skup_str = " + skup_str.ToString();
            if (str != null) sql += " AND h.prac_str = '" + str + "'";
            if (os_cislo != null) sql += " AND h.os_cislo = " + os_cislo;
            // Only here does the editor status limit the items, matching the sab.sta_edt condition
            // in DataBind.
            if (sta_edt != null) sql += " AND sab.sta_edt = " + sta_edt;

            sql += " GROUP BY c.cislo, c.vyznam ORDER BY c.vyznam";
            DataTable pozadavek = new DataTable("pozadavek");
            pozadavek.Columns.Add("cislo", typeof(int));
            pozadavek.Columns.Add("vyznam", typeof(string));
            DataRow row1 = pozadavek.NewRow();
            row1["cislo"] = DBNull.Value;
            row1["vyznam"] = "---[%Všechny%]---";
            pozadavek.Rows.Add(row1);
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    DataRow row = pozadavek.NewRow();
                    row["cislo"] = GetNullOrData.GetDbInt32(dr, "cislo");
                    row["vyznam"] = GetNullOrData.GetDbString(dr, "vyznam");
                    pozadavek.Rows.Add(row);
                }
            }
            return pozadavek;
        }
    }
}
