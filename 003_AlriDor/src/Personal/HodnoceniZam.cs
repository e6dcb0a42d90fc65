/*
 * Reads the current employee's KPI evaluation data for display. HodnAkce lists the closed
 * evaluation actions (ukonceno = 'a') of Globals.OsCislo, newest period first, and each of its
 * rows supplies the cislo_pom and obdobi that HodnoceniCilu and CelkoveHodnoceni take as their
 * key. HodnoceniCilu returns the per-criterion weights and results for that key, and
 * CelkoveHodnoceni folds the same rows into one weighted average. Every method queries for the
 * logged-in employee only and closes its reader in a finally block, so a failing lookup still
 * releases it.
 */
using System;
using System.Web;
using System.Data;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Exceptions;

namespace AlriDor.Personal
{
    [Author("MD", "2006-11-07")]
    [DataObject()]
    public class HodnoceniZam
    {
        #region Seznam akcí pro hodnocení
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable HodnAkce()
        {
            DataTable table = new DataTable("hodn_akce");

            table.Columns.Add("id", typeof(int));
            table.Columns.Add("akce", typeof(short));
            table.Columns.Add("nazev", typeof(string));
            table.Columns.Add("cislo_pom", typeof(short));
            table.Columns.Add("obdobi", typeof(TDate));

            string sel = "select id, akce, cislo_pom, obdobi "
                       + "from kpi_telegr "
                       + "where os_cislo = " + Globals.OsCislo.ToString() + " and ukonceno = 'a' "
                       + "order by obdobi desc, cislo_pom";
            // Declared outside try so the finally block can reach it even when ExecuteReader
            // itself throws; it then stays null and the check skips cleanup.
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sel);
                while (reader.Read())
                {
                    DataRow row = table.NewRow();

                    row["id"] = GetNullOrData.GetDbInt32(reader, 0);
                    row["akce"] = GetNullOrData.GetDbInt16(reader, 1);
                    // The action name comes from a second query per row, run while the main reader
                    // is still open; when the action code is NULL the lookup is skipped and nazev
                    // stays DBNull.
                    if (!reader.IsDBNull(1))
                    {
                        string nazev = "select popis from kpi_cis_akci where cislo = " + reader.GetInt16(1).ToString();
                        row["nazev"] = SqlPrikaz.ExecuteScalarString(nazev, string.Empty).Trim();
                    }
                    row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, 2);
                    row["obdobi"] = GetNullOrData.GetDbTDate(reader, 3);

                    table.Rows.Add(row);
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
            return table;
        }
        #endregion

        #region Hodnocení cílů pro určitou personální akci
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable HodnoceniCilu(int cislo_pom, TDate obdobi)
        {
            DataTable table = new DataTable("hodn_cilu");

            table.Columns.Add("krit_cislo", typeof(int));
            table.Columns.Add("krit_nazev", typeof(string));
            table.Columns.Add("vaha", typeof(short));
            table.Columns.Add("plneni", typeof(decimal));

            // Its WHERE clause must stay identical to the query in CelkoveHodnoceni, or the listed
            // criteria and the total would disagree. Under SQL comparison rules, rows whose
            // typ_hodn is NULL are dropped by the <> 'o' test along with the 'o' rows.
            string sel = "select krit, vaha, opr_hodn "
                       + "from kpi_vysl "
                       + "where os_cislo = " + Globals.OsCislo.ToString()
                       + " and cislo_pom = " + cislo_pom.ToString()
                       + " and obdobi = " + SqlPrikaz.DateTimeToString((DateTime)obdobi)
                       + " and typ_hodn <> 'o' "
                       + "order by krit";
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sel);
                while (reader.Read())
                {
                    DataRow row = table.NewRow();

                    row["krit_cislo"] = GetNullOrData.GetDbInt32(reader, 0);
                    if (!reader.IsDBNull(0))
                    {
                        string nazev = "select nazev from hod_krit where cislo = " + reader.GetInt32(0).ToString();
                        row["krit_nazev"] = SqlPrikaz.ExecuteScalarString(nazev, string.Empty).Trim();
                    }
                    row["vaha"] = GetNullOrData.GetDbInt16(reader, 1);
                    row["plneni"] = GetNullOrData.GetDbDecimal(reader, 2);

                    table.Rows.Add(row);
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
            return table;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static decimal CelkoveHodnoceni(int cislo_pom, TDate obdobi)
        {
            decimal result = 0;
            int vahy_celkem = 0;
            string sel = "select krit, vaha, opr_hodn "
                       + "from kpi_vysl "
                       + "where os_cislo = " + Globals.OsCislo.ToString()
                       + " and cislo_pom = " + cislo_pom.ToString()
                       + " and obdobi = " + SqlPrikaz.DateTimeToString((DateTime)obdobi)
                       + " and typ_hodn <> 'o' "
                       + "order by krit";
            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sel);
                while (reader.Read())
                {
                    // A NULL weight or rating counts as 0, so such a row adds nothing to the
                    // weighted sum, and a NULL weight also adds nothing to the divisor.
                    short vaha = GetNullOrData.GetInt16(reader, 1, 0);
                    decimal hodnoceni = GetNullOrData.GetDecimal(reader, 2, 0);
                    vahy_celkem += vaha;
                    result += vaha * hodnoceni;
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
            // Weighted mean: weights 2 and 3 with ratings 1.0 and 2.0 give (2*1.0 + 3*2.0) / 5 =
            // 1.6. With no rows or only zero weights the division is skipped and 0 is returned.
            if (vahy_celkem > 0)
                result /= vahy_celkem;
            // Decimal.Round defaults to banker's rounding, so 1.625 becomes 1.62 and 1.635 becomes
            // 1.64.
            return Decimal.Round(result, 2);
        }
        #endregion
    }
}
