/*
 * Stores and reads a per-user sort definition for a printed report, keyed by report number and
 * user, in the prtl_sestavy_trid table: up to five column names, each with an ascending/descending
 * flag, plus a radku_str count. Get reads the stored row into a DataTable laid out by
 * _createTable. GetRadek adds a default row when nothing is stored, and GetSortRetez turns the row
 * into a comma-separated sort string. Update replaces the stored row by deleting and then
 * inserting, and the overloads without a user take it from Globals.User. SQL text is built by
 * concatenation, with _esc doubling single quotes in each string value.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using AlriDor.Data;


namespace AlriDor
{
    /// <summary>
    /// Definice tříděni v tiskovych sestavach
    /// </summary>
[DataObject]
    public class Prtl_sestavy_trid 
    {
		/// <summary>
		/// Returns a table with at most one row. It is empty when either key is null or empty or
		/// when no stored row matches, and otherwise holds the trimmed keys plus the decoded names,
		/// flags and count.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static DataTable Get(string cislo_sestavy, string uzivatel)
		{

            // The column layout comes from _createTable, so even an early return yields a table
            // with all 13 columns that callers can index by name.
            DataTable tabulka = _createTable();
            if ( String.IsNullOrEmpty(cislo_sestavy)) { return tabulka; }
            if (String.IsNullOrEmpty(uzivatel)) { return tabulka; }
           


            // Both keys are trimmed and quote-escaped, and a definition is identified by the pair
            // (cislo, uzivatel).
            IDataReader reader = SqlPrikaz.ExecuteReader("select sl_1_nazev, sl_1_trid, sl_2_nazev, sl_2_trid, sl_3_nazev, sl_3_trid,sl_4_nazev, sl_4_trid,sl_5_nazev, sl_5_trid, radku_str from prtl_sestavy_trid where cislo='" + _esc(cislo_sestavy.Trim()) +  "' and uzivatel='" + _esc(uzivatel.Trim()) + "'",null);
            // Only the first matching row is used; any further rows are ignored.
            if (reader.Read())
            {

                DataRow dataRow = tabulka.Rows.Add();
                    

                dataRow["cislo"] = cislo_sestavy.Trim();
                dataRow["uzivatel"] = uzivatel.Trim();
                // ToString turns a database null into an empty string, so each name column holds a
                // trimmed string.
                dataRow["sl_1_nazev"] = reader[0].ToString().Trim();
                // Flag decoding: "D" reads as false, a null result as false, and any other value
                // (e.g. "A") as true. Update writes "A" for true, so true means ascending in
                // GetSortRetez.
                string trid_str = GetNullOrData.GetString(reader,1);
                dataRow["sl_1_trid"] = (trid_str == null) ? false : (trid_str == "D") ? false : true;
                if (dataRow["sl_1_nazev"] == DBNull.Value) { dataRow["sl_1_trid"] = true; }
             
                dataRow["sl_2_nazev"] = reader[2].ToString().Trim();
                trid_str = GetNullOrData.GetString(reader, 3);
                dataRow["sl_2_trid"] = (trid_str == null) ? false : (trid_str == "D") ? false : true;
                if (dataRow["sl_2_nazev"] == DBNull.Value) { dataRow["sl_2_trid"] = true; }
               
                dataRow["sl_3_nazev"] = reader[4].ToString().Trim();
                trid_str = GetNullOrData.GetString(reader, 5);
                dataRow["sl_3_trid"] = (trid_str == null) ? false : (trid_str == "D") ? false : true;
                if (dataRow["sl_3_nazev"] == DBNull.Value) { dataRow["sl_3_trid"] = true; }

                dataRow["sl_4_nazev"] = reader[6].ToString().Trim();
                trid_str = GetNullOrData.GetString(reader, 7);
                dataRow["sl_4_trid"] = (trid_str == null) ? false : (trid_str == "D") ? false : true;
                if (dataRow["sl_4_nazev"] == DBNull.Value) { dataRow["sl_4_trid"] = true; }

                dataRow["sl_5_nazev"] = reader[8].ToString().Trim();
                trid_str = GetNullOrData.GetString(reader, 9);
                dataRow["sl_5_trid"] = (trid_str == null) ? false : (trid_str == "D") ? false : true;
                if (dataRow["sl_5_nazev"] == DBNull.Value) { dataRow["sl_5_trid"] = true; }

                Int16? radku = GetNullOrData.GetInt16(reader, 10);
                // A missing or zero count falls back to 20, so a stored 0 reads as 20. The Int16
                // value lands in the int column.
                dataRow["radku_str"] = (radku == null || (int?)radku == 0) ? (short)20 : radku;
            }
            reader.Close();


            return tabulka;
        }


		/// <summary>
		/// Same as Get but always returns one row. When nothing is stored, including when a key is
		/// null or empty, a default row is added with all five flags true and radku_str 20, while
		/// cislo, uzivatel and the names stay DBNull.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static DataTable GetRadek(string cislo_sestavy, string uzivatel)
		{
            DataTable tabulka = Get(cislo_sestavy, uzivatel);
            // default hodnoty, pokud neexistuje definice, zde se doplni
            if (tabulka.Rows.Count == 0)
            {
                DataRow dataRow = tabulka.Rows.Add();
                dataRow["sl_1_trid"] = true;
                dataRow["sl_2_trid"] = true;
                dataRow["sl_3_trid"] = true;
                dataRow["sl_4_trid"] = true;
                dataRow["sl_5_trid"] = true;
                dataRow["radku_str"] = 20;
            }
            return tabulka;
        }
		
        /// <summary>
        /// Uses the current user from Globals.User as the second key.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static DataTable GetRadek(string cislo_sestavy)
		{
            return GetRadek(cislo_sestavy, Globals.User);
		}

        /// <summary>
        /// Replaces the stored definition for the (cislo, uzivatel) pair. A new row is inserted
        /// unless every name is null or empty and radku_str is null, so a call with all names empty
        /// and no count only clears the definition.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Update(
                                string cislo_sestavy, string uzivatel,
                                string sl_1_nazev, bool sl_1_trid,
                                string sl_2_nazev, bool sl_2_trid,
                                string sl_3_nazev, bool sl_3_trid,
                                string sl_4_nazev, bool sl_4_trid,
                                string sl_5_nazev, bool sl_5_trid,
                                int? radku_str
                                )
        {
            // The delete runs before the check below, so a call that inserts nothing still removes
            // the existing row. A null cislo_sestavy or uzivatel throws here on Trim.
            SqlPrikaz.ExecuteScalar("delete from prtl_sestavy_trid where cislo='" + _esc(cislo_sestavy.Trim()) + "'  and uzivatel='" + _esc(uzivatel.Trim()) + "'");
            if (!(
                String.IsNullOrEmpty(sl_1_nazev) &&
                String.IsNullOrEmpty(sl_2_nazev) &&
                String.IsNullOrEmpty(sl_3_nazev) &&
                String.IsNullOrEmpty(sl_4_nazev) &&
                String.IsNullOrEmpty(sl_5_nazev) &&
                radku_str == null
                )
            )
            {
                // Flags default to the unquoted SQL null and get a code only where the matching
                // name is present, so a flag without a name is not stored.
                string sl_1_trid_chr = "null"; 
                string sl_2_trid_chr = "null";
                string sl_3_trid_chr = "null";
                string sl_4_trid_chr = "null";
                string sl_5_trid_chr = "null";
                
                // For example, radku_str null with sl_1_nazev set is stored as 20. A count given
                // with all names empty still inserts a row whose names and flags are all null.
                if ( radku_str == null || radku_str == 0 )  { 
                    radku_str = 20; 
                }

                if (!String.IsNullOrEmpty(sl_1_nazev))
                {
                    // true is stored as "A" and false as "D", which Get maps back to true and
                    // false.
                    sl_1_trid_chr = (sl_1_trid==true) ? "A" : "D";
                }
                if (!String.IsNullOrEmpty(sl_2_nazev))
                {
                    sl_2_trid_chr = (sl_2_trid==true) ? "A" : "D";
                }
                if (!String.IsNullOrEmpty(sl_3_nazev))
                {
                    sl_3_trid_chr = (sl_3_trid == true) ? "A" : "D";
                }
                if (!String.IsNullOrEmpty(sl_4_nazev))
                {
                    sl_4_trid_chr = (sl_4_trid == true) ? "A" : "D";
                }
                if (!String.IsNullOrEmpty(sl_5_nazev))
                {
                    sl_5_trid_chr = (sl_5_trid==true)  ? "A" : "D";
                }


                // Example: cislo "7", uzivatel "U", sl_1_nazev "cena" with sl_1_trid false, other
                // names empty and radku_str null gives
                // values('7','U','cena','D',null,null,null,null,null,null,null,null,20).
                StringBuilder prikaz = new StringBuilder();
                prikaz.Append("insert into prtl_sestavy_trid (cislo,uzivatel, sl_1_nazev, sl_1_trid, sl_2_nazev, sl_2_trid,sl_3_nazev, sl_3_trid, sl_4_nazev, sl_4_trid,sl_5_nazev, sl_5_trid, radku_str)values(");
                prikaz.Append("'" + _esc(cislo_sestavy.Trim()) + "',");
                prikaz.Append("'" + _esc(uzivatel.Trim()) + "',");
                prikaz.Append((String.IsNullOrEmpty(sl_1_nazev) ? "null" : "'" + _esc(sl_1_nazev.Trim()) + "'") + ",");
                // The "null" marker is emitted unquoted so SQL receives NULL, while real codes are
                // quoted.
                prikaz.Append((sl_1_trid_chr == "null" ? sl_1_trid_chr : "'" + sl_1_trid_chr + "'") + ",");
                prikaz.Append((String.IsNullOrEmpty(sl_2_nazev) ? "null" : "'" + _esc(sl_2_nazev.Trim()) + "'") + ",");
                prikaz.Append((sl_2_trid_chr == "null" ? sl_2_trid_chr : "'" + sl_2_trid_chr + "'") + ",");
                prikaz.Append((String.IsNullOrEmpty(sl_3_nazev) ? "null" : "'" + _esc(sl_3_nazev.Trim()) + "'") + ",");
                prikaz.Append((sl_3_trid_chr == "null" ? sl_3_trid_chr : "'" + sl_3_trid_chr + "'") + ",");
                prikaz.Append((String.IsNullOrEmpty(sl_4_nazev) ? "null" : "'" + _esc(sl_4_nazev.Trim()) + "'") + ",");
                prikaz.Append((sl_4_trid_chr == "null" ? sl_4_trid_chr : "'" + sl_4_trid_chr + "'") + ",");
                prikaz.Append((String.IsNullOrEmpty(sl_5_nazev) ? "null" : "'" + _esc(sl_5_nazev.Trim()) + "'") + ",");
                prikaz.Append((sl_5_trid_chr == "null" ? sl_5_trid_chr : "'" + sl_5_trid_chr + "'") + ",");
                // radku_str is non-null here after the default above, so ToString gives a bare
                // number.
                prikaz.Append(radku_str.ToString());
                prikaz.Append(")");

                SqlPrikaz.ExecuteScalar(prikaz.ToString());
            }

           
        }
        /// <summary>
        /// Same as the other Update, with Globals.User as the user key.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Update(
                                string cislo_sestavy,
                                string sl_1_nazev, bool sl_1_trid,
                                string sl_2_nazev, bool sl_2_trid,
                                string sl_3_nazev, bool sl_3_trid,
                                string sl_4_nazev, bool sl_4_trid,
                                string sl_5_nazev, bool sl_5_trid,
                                int? radku_str
                                )
        {
            string uzivatel = Globals.User;

            Update(cislo_sestavy, uzivatel,
                sl_1_nazev, sl_1_trid,
                sl_2_nazev, sl_2_trid,
                sl_3_nazev, sl_3_trid,
                sl_4_nazev, sl_4_trid,
                sl_5_nazev, sl_5_trid,
                radku_str);
        }

        /// <summary>
        /// Builds a sort string from the stored definition. For example, slot 1 "cena" with flag
        /// true, slot 2 empty and slot 3 "datum" with flag false give "cena ASC,datum DESC". It
        /// reads through Get, not GetRadek, so with no stored row the result is an empty string.
        /// </summary>
        public static string GetSortRetez(string cis_sestavy, string uzivatel)
        {
            StringBuilder sortStr = new StringBuilder();

            DataTable tableTr = Get(cis_sestavy, uzivatel);

            if (tableTr.Rows.Count > 0)
            {
                DataRow dataRow = tableTr.Rows[0];

                for (int sl = 1; sl <= 5; sl++)
                {
                    // Slots whose name is empty after trimming are skipped, so gaps between slots
                    // leave no empty entries.
                    if (dataRow["sl_" + sl.ToString() + "_nazev"] != DBNull.Value)
                    {
                        string sort = dataRow["sl_" + sl.ToString() + "_nazev"].ToString().Trim();

                        string sel = "";
                        if (sort != "")
                        {
                            // DESC is the fallback for a DBNull flag. A row from Get always holds
                            // a bool here, and true gives ASC.
                            sel = "DESC";
                           
                            if (dataRow["sl_" + sl.ToString() + "_trid"] != DBNull.Value)
                            {
                                sel = ((bool)dataRow["sl_" + sl.ToString() + "_trid"] == true) ? "ASC" : "DESC";
                                   
                            }
                            
                            // Names are appended as stored, without quoting or escaping.
                            sortStr.Append(sort + " " + sel + ",");
                        }


                    }
                }
                // With no usable names the result is an empty string; otherwise the trailing comma
                // left by the loop is removed.
                if (sortStr.Length == 0) { return ""; }
                sortStr.Remove(sortStr.Length - 1, 1);
            }

            return sortStr.ToString();
        }
        /// <summary>
        /// Uses Globals.User as the user key.
        /// </summary>
        public static string GetSortRetez(string cis_sestavy)
        {
            string uzivatel = Globals.User;
            return GetSortRetez(  cis_sestavy,  uzivatel);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b. A null text throws.
        /// </summary>
        private static string _esc(string text)
        {
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Defines the 13-column layout shared by Get and GetRadek: the two keys, five name/flag
        /// pairs and radku_str as int. The column names must match the keys indexed in Get,
        /// GetRadek and GetSortRetez.
        /// </summary>
        private static DataTable _createTable() {
            DataTable tabulka = new DataTable();

            tabulka.Columns.Add("cislo", typeof(string));
            tabulka.Columns.Add("uzivatel", typeof(string));
            tabulka.Columns.Add("sl_1_nazev", typeof(string));
            tabulka.Columns.Add("sl_1_trid", typeof(bool));
            tabulka.Columns.Add("sl_2_nazev", typeof(string));
            tabulka.Columns.Add("sl_2_trid", typeof(bool));
            tabulka.Columns.Add("sl_3_nazev", typeof(string));
            tabulka.Columns.Add("sl_3_trid", typeof(bool));
            tabulka.Columns.Add("sl_4_nazev", typeof(string));
            tabulka.Columns.Add("sl_4_trid", typeof(bool));
            tabulka.Columns.Add("sl_5_nazev", typeof(string));
            tabulka.Columns.Add("sl_5_trid", typeof(bool));
            tabulka.Columns.Add("radku_str", typeof(int));

            return tabulka;
        }
    }
}
