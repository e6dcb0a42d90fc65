/*
 * Builds a one-row DataTable of payroll details for the employee whose number is in
 * Globals.OsCislo. It reads that employee from pracovnici, left-joined to the default payment
 * account valid in the employee's company period. Insurance codes become full names through
 * CisOsoby, and yes/no codes become resource texts through SayYesOrNo. If no employee row is
 * found, the table keeps its columns but has no rows.
 */
namespace AlriDor.Personal
{
    using AlriDor.Ciselniky;
    using AlriDor.Data;
    using AlriDor.Obecne;
    using System;
    using System.ComponentModel;
    using System.Data;

    [Author("AB", "2009-08-14")]
    [DataObject]
    public class MzdoveUdaje
    {
        /// <summary>
        /// Returns empty when value is null. "a" or "n" in any letter case is replaced by the
        /// ZmenaTextu text for the [%Ano%] or [%Ne%] key. Any other value passes through unchanged,
        /// so "x" returns "x".
        /// </summary>
        private string SayYesOrNo(string value, string empty)
        {
            if (value == null)
            {
                return empty;
            }
            if (value.ToLower() == "a")
            {
                return ReadGlobalResource.ZmenaTextu("[%Ano%]");
            }
            if (value.ToLower() == "n")
            {
                return ReadGlobalResource.ZmenaTextu("[%Ne%]");
            }
            return value;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Zamestatnec()
        {
            // The column schema is built before querying, so a caller binding to the result always
            // gets these columns, even with zero rows.
            DataTable table = new DataTable();
            table.Columns.Add("zdrav_poj", typeof(string));
            table.Columns.Add("zdrav_poj_od", typeof(DateTime));
            table.Columns.Add("min_zdrav_poj", typeof(string));
            table.Columns.Add("dan_sleva", typeof(string));
            table.Columns.Add("sleva_od", typeof(DateTime));
            table.Columns.Add("sleva_do", typeof(DateTime));
            table.Columns.Add("student", typeof(string));
            table.Columns.Add("vyziv_os_exm", typeof(short));
            table.Columns.Add("vypl_str", typeof(short));
            table.Columns.Add("souhlas_cud", typeof(bool));
            table.Columns.Add("souhlas_cud_text", typeof(string));
            table.Columns.Add("clen_roh", typeof(string));
            table.Columns.Add("cislo_platby", typeof(string));
            table.Columns.Add("cislo_banky", typeof(string));
            table.Columns.Add("iban", typeof(string));
            table.Columns.Add("swift", typeof(string));

            // The join keeps only platby rows with vychozi_ucet = 'a' whose dat_od to dat_do range
            // contains @obdobi, treating a null end as open. Being an outer join, a missing
            // account leaves the bank columns null instead of dropping the employee.
            string sql = "SELECT " +
                        "z.zdrav_poj, z.zdrav_poj_od, z.min_zdrav_poj, z.dan_sleva, z.sleva_od, z.sleva_do, z.student, z.vyziv_os_exm," +
                        " z.souhlas_cud_mzd, " +
                        "z.vypl_str, z.clen_roh, p.cislo_platby, p.cislo_banky, p.iban, p.swift " +
                        "FROM pracovnici z " +
                        "LEFT OUTER JOIN platby p ON p.os_cislo = z.os_cislo AND (p.dat_od <= @obdobi OR p.dat_od IS NULL) AND (p.dat_do >= @obdobi OR p.dat_do IS NULL) AND p.vychozi_ucet = 'a' " +
                        "WHERE z.os_cislo = @os_cislo";
            ParametryPrikazu parameters = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCislo),
                new VelmeZo("obdobi", DbType.Date, ViceIco.ObdobiPodnikuPodleZamestnance(Globals.OsCislo, 1))
            };
            // One lookup instance serves both zdrav_poj and min_zdrav_poj.
            CisOsoby cisOsoby = new CisOsoby("zp");
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref parameters))
            {
                // Only the first result row is used.
                if (reader.Read())
                {

                    DataRow row = table.Rows.Add();
                    // A null code is skipped and the cell stays null. Otherwise the Int16 code is
                    // turned into a string key for CelyNazev.
                    if (reader["zdrav_poj"] != System.DBNull.Value)
                    {
                        string zp = GetNullOrData.GetInt16(reader, "zdrav_poj").ToString();
                        row["zdrav_poj"] = cisOsoby.CelyNazev(zp);
                    }
                    row["zdrav_poj_od"] = GetNullOrData.GetDbDateTime(reader, "zdrav_poj_od");
                    if (reader["min_zdrav_poj"] != System.DBNull.Value)
                    {
                        string zp = GetNullOrData.GetInt16(reader, "min_zdrav_poj").ToString();
                        row["min_zdrav_poj"] = cisOsoby.CelyNazev(zp);
                    }
                    row["dan_sleva"] = SayYesOrNo(GetNullOrData.GetString(reader, "dan_sleva"), null);
                    row["sleva_od"] = GetNullOrData.GetDbDateTime(reader, "sleva_od");
                    row["sleva_do"] = GetNullOrData.GetDbDateTime(reader, "sleva_do");
                    row["student"] = SayYesOrNo(GetNullOrData.GetString(reader, "student"), null);
                    row["vyziv_os_exm"] = GetNullOrData.GetDbInt16(reader, "vyziv_os_exm");
                    row["vypl_str"] = GetNullOrData.GetDbInt16(reader, "vypl_str");


                    // A null consent value defaults to "n", so souhlas_cud becomes false. The
                    // boolean test is case-sensitive, while SayYesOrNo is not.
                    string y = GetNullOrData.GetString(reader, "souhlas_cud_mzd", "n");
                    row["souhlas_cud"] = y == "a";
                    row["souhlas_cud_text"] = SayYesOrNo(y, "Ano");
                    // clen_roh is filled only when consent is exactly "a" and otherwise stays
                    // null.
                    if (y == "a")
                    {
                        row["clen_roh"] = SayYesOrNo(GetNullOrData.GetString(reader, "clen_roh"), null);
                    }
                    // The bank fields come from the joined platby row and are null there when no
                    // default account matched the period.
                    row["cislo_banky"] = GetNullOrData.GetString(reader, "cislo_banky", true);
                    row["cislo_platby"] = GetNullOrData.GetString(reader, "cislo_platby", true);
                    row["iban"] = GetNullOrData.GetString(reader, "iban", true);
                    row["swift"] = GetNullOrData.GetString(reader, "swift", true);
                }
                reader.Close();
            }
            return table;
        }
    }
}
