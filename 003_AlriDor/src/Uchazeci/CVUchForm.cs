/*
 * Turns form data held in DataTables into SQL INSERT text and writes it to the database, with
 * helpers for empty-row checks, new os_cislo numbers, duplicate lookup in uchazeci and a vybriz
 * position check. Statements from GetInsertStrings and GetSqlCommandKontakty form the kind of list
 * SaveData takes. SaveData runs them and then any documents inside one transaction, and rolls back
 * on any exception. A row whose only filled columns are id and os_cislo counts as empty and
 * produces no statement. Contacts are written to u_telefony with the tel_kam labels 'Telefon domů'
 * and 'E-mail domů', and Duplicita searches by those same labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Security;
using AlriDor.PracovniMista;

namespace AlriDor.Uchazeci
{
    /// <summary>
    /// Holds only static methods and no fields, so every call works directly on the DataTables and
    /// database it is given.
    /// </summary>
    public class CVUchForm
    {

        /// <summary>
        /// Returns false as soon as a listed column other than id and os_cislo holds a non-string
        /// value or a non-empty string. DBNull, null and empty strings are skipped, so a row with
        /// nothing else filled, or an empty column list, yields true. A string of spaces counts as
        /// filled, and so does any non-string value such as 0 or false.
        /// </summary>
        private static bool _IsEmptyRow(DataRow aRow, string[] aCol)
        {
            bool Result = true;
            foreach (string s in aCol)
            {
                object isdbnull = aRow[s];
                if (s != "id" && s != "os_cislo" && isdbnull != DBNull.Value && isdbnull != null)
                {
                    if (isdbnull is string)
                    {
                        if (!string.IsNullOrEmpty(isdbnull.ToString()))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Checks every column of the row's own table, so IsEmptyTable and IsEmptyNotNull leave out
        /// id and os_cislo in the same way GetInsertString does.
        /// </summary>
        private static bool _IsEmptyRow(DataRow aRow)
        {
            string[] aCol = aRow.Table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray<string>();
            return _IsEmptyRow(aRow, aCol);
        }

        /// <summary>
        /// Writes aOsCislo into the os_cislo column of every row before building its statement, so
        /// the caller's DataTable is changed and must have an os_cislo column. The table name
        /// becomes the INSERT target. Empty rows give an empty string and are left out, so the
        /// result can be shorter than Rows.Count, or empty.
        /// </summary>
        public static string[] GetInsertStrings(DataTable aDataTable, string[] aCol, decimal aOsCislo)
        {
            List<String> aResult = new List<string>();
            for (int i = 0; i < aDataTable.Rows.Count; i++)
            {
                DataRow dr = aDataTable.Rows[i];
                // Setting os_cislo cannot make an empty row count as filled, because _IsEmptyRow
                // ignores that column.
                dr["os_cislo"] = aOsCislo;
                var str = GetInsertString(dr, aCol, aDataTable.TableName);
                if (!string.IsNullOrEmpty(str))
                {
                    aResult.Add(str);
                }
            }
            return aResult.ToArray();
        }

        /// <summary>
        /// Builds one INSERT for the columns in aCol order, taking each value from the row by that
        /// name; an empty row yields string.Empty instead. Example: table t, aCol {"a","b"}, a =
        /// "x" and b = DBNull give INSERT INTO t (a,b) VALUES (x as converted by
        /// StringToDbString,NULL).
        /// </summary>
        public static string GetInsertString(DataRow aDataRow, string[] aCol, string aTableName)
        {
            if (_IsEmptyRow(aDataRow, aCol))
            {
                return string.Empty;
            }

            string res = "INSERT INTO " + aTableName + " (";
            string tmpcols = "";
            string tmpvals = "";
            string sep, val;

            System.Data.DataRow row = aDataRow;
            for (int j = 0; j < aCol.Length; j++)
            {
                sep = "";
                // The comma goes after every column except the last, so the column list and the
                // value list keep the same length and order.
                if (j < aCol.Length - 1) { sep = ","; }

                string s = aCol[j];
                tmpcols += s + sep;

                object isdbnull = row[aCol[j]];
                Type typ = isdbnull.GetType();
                if (isdbnull != DBNull.Value)
                {
                    if (typ == typeof(string))
                    {
                        val = System.Convert.ToString(isdbnull);
                        // An empty string is written as NULL, the same as DBNull.
                        if (val.Length == 0) { tmpvals += "NULL" + sep; }
                        else
                        {
                            // Only the tel_cislo column skips InputChecker.Text; every other
                            // string value goes through it before StringToDbString.
                            if (s != "tel_cislo")//telefon neprochazi InputCheckerem
                            {
                                val = InputChecker.Text(val, "InsValue");
                            }
                            tmpvals += SqlPrikaz.StringToDbString(val) + sep;
                        }
                    }
                    else if (typ == typeof(DateTime))
                    {
                        // DateTime values use the SqlPrikaz date text, and all other types use
                        // Convert.ToString unchanged.
                        val = SqlPrikaz.DateTimeToString((DateTime)isdbnull);
                        tmpvals += val + sep;
                    }
                    else
                    {
                        tmpvals += System.Convert.ToString(isdbnull) + sep;
                    }
                }
                else
                {
                    tmpvals += "NULL" + sep;
                }
            }
            res = res + tmpcols + ") VALUES (" + tmpvals + ")";
            return res;
        }

        /// <summary>
        /// Starts from the largest os_cislo in uchazeci and increments until the number has no row
        /// in u_archiv, so the result is always above that maximum and also unused in the archive.
        /// Example: max 100 with 101 archived: 101 gives count 1, 102 gives count 0, and 102 is
        /// returned. If the query yields the fallback 1, the first number tried is 2.
        /// </summary>
        public static decimal GetNewEvCislo()
        {
            decimal aResCVal = 1;
            aResCVal = SqlPrikaz.ExecuteScalarDecimal("SELECT max(os_cislo) FROM uchazeci", aResCVal);
            int aResIVal = 1;
            while (aResIVal != 0) //KontrolaUnique
            {
                aResCVal++;
                aResIVal = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM u_archiv WHERE os_cislo = " + aResCVal.ToString(), 0);
            }
            return aResCVal;
        }

        /// <summary>
        /// Reads the CVUchFormDuplicita mode and the jmeno, prijmeni, telefon and email values from
        /// the first row, then calls Duplicita without an id_podniku filter. The table needs at
        /// least one row, and jmeno and prijmeni must hold strings, because a DBNull there makes
        /// the cast throw. A DBNull telefon or email becomes null.
        /// </summary>
        public static decimal? GetDuplicitaUchazece(DataTable aData)
        {
            var aDuplicita = Parametry.ParametrCti("CVUchFormDuplicita");
            string aJmeno = (string)aData.Rows[0]["jmeno"];
            string aPrijmeni = (string)aData.Rows[0]["prijmeni"];
            string aTelefon = aData.Rows[0]["telefon"] == DBNull.Value ? null : aData.Rows[0]["telefon"].ToString();
            string aEmail = aData.Rows[0]["email"] == DBNull.Value ? null : aData.Rows[0]["email"].ToString();
            return Duplicita(aJmeno, aPrijmeni, aTelefon, aEmail, null, aDuplicita);
        }

        /// <summary>
        /// vrací os_cislo jen v případě, že je v konfiguraci nastaven parametr
        /// </summary>
        /// <param name="aJmeno"></param>
        /// <param name="aPrijmeni"></param>
        /// <param name="aTelefon"></param>
        /// <param name="aEmail"></param>
        /// <param name="aParam"></param>
        /// <returns></returns>
        public static decimal? Duplicita(string aJmeno, string aPrijmeni, string aTelefon, string aEmail, int? aIdPodniku, string aParam = null)
        {
            // -1 is the fallback passed to both scalar queries, and it means no match.
            int defaultOsCislo = -1;
            var aDuplicita = aParam;
            // An explicit aParam wins; only a null or empty one falls back to the stored
            // CVUchFormDuplicita parameter.
            if (string.IsNullOrEmpty(aDuplicita))
            {
                aDuplicita = Parametry.ParametrCti("CVUchFormDuplicita");
            }
            // A blank mode or mode "0" turns the check off. A blank jmeno or prijmeni also returns
            // null, because the query always matches on both.
            if (string.IsNullOrWhiteSpace(aDuplicita) || aDuplicita == "0")
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(aJmeno) || string.IsNullOrWhiteSpace(aPrijmeni))
            {
                return null;
            }


            // jmeno and prijmeni are trimmed before comparison, while telefon and email are
            // compared as passed. Any mode other than "1" or "2" matches on the two names alone.
            string sqll = "SELECT os_cislo FROM uchazeci WHERE jmeno = " + SqlPrikaz.StringToDbString(aJmeno.Trim()) + " AND prijmeni = " + SqlPrikaz.StringToDbString(aPrijmeni.Trim());
            if (aDuplicita == "1") //telefon
            {
                // In mode "1" a missing telefon returns null rather than falling back to a
                // name-only match, and mode "2" does the same for a missing email.
                if (string.IsNullOrWhiteSpace(aTelefon))
                {
                    return null;
                }
                sqll += " AND os_cislo IN (SELECT os_cislo FROM u_telefony WHERE tel_kam = 'Telefon domů' AND tel_cislo = " + SqlPrikaz.StringToDbString(aTelefon) + ")";
            }
            if (aDuplicita == "2") //E-mail
            {
                if (string.IsNullOrWhiteSpace(aEmail))
                {
                    return null;
                }
                sqll += " AND os_cislo IN (SELECT os_cislo FROM u_telefony WHERE tel_kam = 'E-mail domů' AND tel_cislo = " + SqlPrikaz.StringToDbString(aEmail) + ")";
            }
            // A non-null aIdPodniku restricts matches to rows with that id_podniku; null searches
            // all of them.
            if (aIdPodniku != null)
            {
                sqll += " AND id_podniku = " + aIdPodniku;
            }

            // Rows with duplicita NULL are preferred, and a row with duplicita set is looked for
            // only when none match. ORDER BY os_cislo puts the lowest matching number first, so
            // matches 12 and 7 give 7 as the first row.
            var aResDecVal = SqlPrikaz.ExecuteScalarDecimal(sqll + " AND duplicita IS NULL ORDER BY os_cislo", -1);
            if (aResDecVal == defaultOsCislo)
            {
                aResDecVal = SqlPrikaz.ExecuteScalarDecimal(sqll + " AND duplicita IS NOT NULL ORDER BY os_cislo", -1);
            }

            if (aResDecVal == defaultOsCislo)
            {
                return null;
            }
            return aResDecVal;
        }

        /// <summary>
        /// Builds an in-memory u_telefony table with up to two rows, telefon then email, using the
        /// tel_kam labels Duplicita searches for, and turns the rows into INSERTs for aEvCislo. A
        /// DBNull value adds no row. An empty-string value still produces a statement, with
        /// tel_cislo written as NULL, because the filled tel_kam keeps the row from counting as
        /// empty. Both values sit in tel_cislo, so neither passes through InputChecker.Text.
        /// </summary>
        public static string[] GetSqlCommandKontakty(DataTable aData, decimal aEvCislo)
        {
            DataTable tmp_tbl = new DataTable("u_telefony");
            tmp_tbl.Columns.Add("os_cislo", typeof(decimal));
            tmp_tbl.Columns.Add("tel_cislo", typeof(string));
            tmp_tbl.Columns.Add("tel_kam", typeof(string));

            var telefon = aData.Rows[0]["telefon"];
            var email = aData.Rows[0]["email"];

            if (telefon != DBNull.Value)
            {
                var row = tmp_tbl.NewRow();
                row["os_cislo"] = aEvCislo;
                row["tel_cislo"] = telefon.ToString();
                row["tel_kam"] = "Telefon domů";
                tmp_tbl.Rows.Add(row);
            }
            if (email != DBNull.Value)
            {
                var row = tmp_tbl.NewRow();
                row["os_cislo"] = aEvCislo;
                row["tel_cislo"] = email.ToString();
                row["tel_kam"] = "E-mail domů";
                tmp_tbl.Rows.Add(row);
            }
            return CVUchForm.GetInsertStrings(tmp_tbl, new string[] { "os_cislo", "tel_cislo", "tel_kam" }, aEvCislo);
        }

        /// <summary>
        /// Calls VyberovaRizeni.ZarazeniUchazeceDoVR only when IdVr parses to a positive number. A
        /// non-empty dictionary must contain the IdVr key, or the indexer throws. doporucil is read
        /// only after IdVr parses, and it stays null when the key is missing or is not a decimal.
        /// </summary>
        public static void ZarazeniUchazeceDoVR(Dictionary<string, string> aParam, decimal aEvCislo)
        {
            int idVr = -1;
            decimal? doporucil = null;
            if (aParam.Count > 0 && int.TryParse(aParam["IdVr"], out idVr))
            {
                decimal tmpDoporucil;
                if (decimal.TryParse((aParam.ContainsKey("doporucil") ? aParam["doporucil"] : null), out tmpDoporucil))
                {
                    doporucil = tmpDoporucil;
                }
            }
            if (idVr > 0)
            {
                AlriDor.VyberovaRizeni.VyberovaRizeni.ZarazeniUchazeceDoVR(aEvCislo, idVr, doporucil);
            }
        }


        /// <summary>
        /// For each row, stores the bytes in info_blob first, then fills the row and inserts it
        /// into u_dok_prijate with the returned blob id. Each row needs a byte[] in data and a
        /// string in typ_dokumentu, or the casts throw. All rows get today's date as datum_prijeti.
        /// </summary>
        public static void SaveDokuments(DataTable aData, decimal aEvCislo)
        {
            foreach (DataRow dr in aData.Rows)
            {
                int? aBlobID = null;
                byte[] data = ((byte[])dr["data"]);
                SqlPrikaz.SaveByteToInfoBlob(ref aBlobID, aEvCislo, (short)0, (short)CisSady.EvidencniCislo.Uchazec, null, null, data, false, null, null, null);
                //******** ERROR ZDROJ ***************
                if (aBlobID != null)
                {
                    // A returned blob id that has no matching info_blob row is only logged; the
                    // document row is still inserted with that id.
                    string checkSql = "SELECT count(*) FROM info_blob WHERE id = " + aBlobID.ToString();
                    if (SqlPrikaz.ExecuteScalarInt16(checkSql, (short)0) == 0)
                    {
                        ExceptionUtility.LogProcess(new Exception("CVUchForm.aspx. Přestože bylo vráceno 'info_blob.id', nebyl v tabulce 'info_blob' nalezen odpovídající záznam. " + checkSql + ". Data.Length = " + data.Length.ToString() + "."));
                    }
                }
                dr["id_blob"] = aBlobID;
                dr["os_cislo"] = aEvCislo;
                dr["datum_prijeti"] = System.DateTime.Today.Date;
                // -1 fills the id value because it is the first value in the statement, so the
                // text holds "(-1". The Replace below turns that into a {0} placeholder, which
                // goes to InsertWithSerial together with the table name and the key column id.
                dr["id"] = -1;
                // An empty typ_dokumentu is stored as "?".
                dr["typ_dokumentu"] = (string.IsNullOrEmpty((string)dr["typ_dokumentu"])) ? "?" : dr["typ_dokumentu"];
                // datum_prijeti is always set, so the row never counts as empty and
                // GetInsertString always returns a full statement for the Replace to act on.
                SqlPrikaz.InsertWithSerial(CVUchForm.GetInsertString(dr, new string[] { "id", "os_cislo", "typ_dokumentu", "datum_prijeti", "nazev_soubor", "id_blob" }, "u_dok_prijate").Replace("(-1", "({0}"), "u_dok_prijate", "id", true, null);
            }
        }

        /// <summary>
        /// Runs every command in list order and then the documents inside one transaction. Commit
        /// runs only after all of them succeed; any exception rolls back and is rethrown, so either
        /// everything is stored or nothing is. aDokumenty may be null.
        /// </summary>
        public static void SaveData(List<string> aCommList, DataTable aDokumenty, decimal aEvCislo)
        {
            // s transakcemi. 
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    foreach (string s in aCommList)
                    {
                        //bylo by ideální to vyřešit nějak elegantněji, aby se v metodě CVUchForm.Insert nemusely rozlišovat různé tabulky
                        if (s.StartsWith("INSERT INTO u_prac_povol "))
                        {
                            // Statements for u_prac_povol go through InsertWithSerial with id as
                            // the key column; every other statement runs as a plain non-query
                            // within the transaction.
                            SqlPrikaz.InsertWithSerial(s, "u_prac_povol", "id", true);
                        }
                        else
                        {
                            SqlPrikaz.ExecuteNonQuery(s, true);
                        }
                    }
                    if (aDokumenty != null)
                    {
                        SaveDokuments(aDokumenty, aEvCislo);
                    }
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// A null table, a table with no rows, or one whose rows have nothing filled outside id and
        /// os_cislo counts as empty. The first filled row returns false.
        /// </summary>
        public static bool IsEmptyTable(DataTable aTable)
        {
            bool Result = true;
            if (aTable == null)
            {
                return true;
            }
            foreach (DataRow dr in aTable.Rows)
            {
                if (!_IsEmptyRow(dr))
                {
                    return false;
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns true when any filled row has one of the named columns as DBNull, null or an
        /// empty string. Empty rows are skipped, and names missing from the table are ignored
        /// because only the table's own columns are checked. Example: aNotNullColumns {"jmeno"} and
        /// a row with only prijmeni filled gives true, while a fully empty row gives false.
        /// </summary>
        public static bool IsEmptyNotNull(DataTable aData, string[] aNotNullColumns)
        {
            bool Result = false;
            foreach (DataRow dr in aData.Rows)
            {
                if (!_IsEmptyRow(dr))
                {
                    foreach (DataColumn s in dr.Table.Columns)
                    {
                        if (aNotNullColumns.Contains<string>(s.ColumnName))
                        {
                            var nVal = dr[s];
                            if (nVal == null || nVal == DBNull.Value)
                            {
                                return true;
                            }
                            if (nVal.GetType() == typeof(string) && (string.IsNullOrEmpty(nVal.ToString())))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Looks up id_pracmist of vybriz aIdVR and reads PracMisto attribute 6 as of today,
        /// trimmed. Codes "121", "131" and "141" return true, and "121" and "131" also set
        /// aVedouci. An unknown vybriz (the -1 fallback) or a null or empty attribute returns false
        /// with aVedouci false.
        /// </summary>
        public static bool IsUrednikVR(int aIdVR, out bool aVedouci)
        {
            aVedouci = false;
            bool aResult = false;
            int aPmId = SqlPrikaz.ExecuteScalarInt32(string.Format("SELECT id_pracmist FROM vybriz WHERE id_vybriz = {0}", aIdVR), -1);
            if (aPmId == -1)
            {
                return false;
            }
            string aPozice = AlriDor.PracovniMista.PracMisto.AtributPM(aPmId, 6, System.DateTime.Today)?.Trim();
            if (!string.IsNullOrEmpty(aPozice))
            {
                if (aPozice == "121" || aPozice == "131" || aPozice == "141")
                {
                    aResult = true;
                }
                if (aPozice == "121" || aPozice == "131")
                {
                    aVedouci = true;
                }
            }
            return aResult;
        }
    }
}
