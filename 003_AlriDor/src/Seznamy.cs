/*
 * Builds DataTables of rows from the pracovnici table for data-bound controls, and both public
 * methods are marked as DataObject Select methods. Zamestnanci puts one SQL statement together
 * from today's date, a column and join supplied by Dny_Mimo and an optional list of kmen_str
 * codes. It runs the statement through SqlPrikaz.ExecuteToList and projects each row into an
 * anonymous type with an added photo link, which ToDataTableFast turns into the table.
 * ZamestnanciDDLB instead reads rows with a data reader and fills a three-column table by hand.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using AlriDor.Security;
using AlriDor.Data;
using System.ComponentModel;

namespace AlriDor
{
    [Author("JN", "2006-08-24")]
    [DataObject(true)]
    public class Seznamy
    {
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Zamestnanci(string strediska)
        {
            DataTable data = new DataTable("zamestnanci");
            data.Columns.Add("os_cislo", typeof(decimal));
            data.Columns.Add("prijmeni", typeof(string));
            data.Columns.Add("jmeno", typeof(string));
            data.Columns.Add("titul", typeof(string));
            data.Columns.Add("ulice_trv", typeof(string));
            data.Columns.Add("misto_trv", typeof(string));
            data.Columns.Add("kmen_str", typeof(string));
            data.Columns.Add("datum_nastupu", typeof(DateTime));
            data.Columns.Add("datum_vystupu", typeof(DateTime));

            data.Columns.Add("foto", typeof(string));
            data.Columns.Add("mes", typeof(decimal));

            _ = Globals.RadkovePrava;
            var showFoto = AlriDor.Funkce.Pracovnik.ShowPhoto();
            string dnes = AlriDor.Data.SqlPrikaz.DateTimeToString(DateTime.Today);
            // Only people employed today are selected: those who started on or before today and
            // have either no leave date or one not before today. kmen_str is replaced by the nazev
            // from stred through a left join, so a person whose code has no match still appears,
            // with a null kmen_str. mes comes from the Dny_Mimo join when IsDbMesEnabled is set
            // and is the constant 0.0 otherwise.
            string sql = "SELECT p.os_cislo, p.prijmeni, p.jmeno, p.titul, p.ulice_trv, p.misto_trv, s.nazev AS kmen_str, p.datum_nastupu, p.datum_vystupu" +
                (AlriDor.Funkce.Dny_Mimo.IsDbMesEnabled ? ", mimo.mes " : ", 0.0 AS mes ") +
                "FROM pracovnici p " +
                AlriDor.Funkce.Dny_Mimo.getMesSqlLeftOuterJoin("mimo", "mes", dnes, null, false, "p.os_cislo", null) +
                "LEFT OUTER JOIN stred s ON p.kmen_str = s.str " +
                "WHERE p.datum_nastupu <= " + dnes + " AND (p.datum_vystupu IS NULL OR p.datum_vystupu >= " + dnes + ")";
            #region Orizen omezeny k urcitym strediskum

            // A null or empty strediska leaves the list unfiltered. Otherwise each comma-separated
            // piece goes through InputChecker.Stredisko and its result is wrapped in quotes, so
            // "A,B" adds AND p.kmen_str IN ('A', 'B'). This condition has to be appended before
            // the ORDER BY clause.
            if (!String.IsNullOrEmpty(strediska))
            {
                string[] ss = strediska.Split(',');
                strediska = String.Empty;
                foreach (string s in ss)
                {
                    string st = InputChecker.Stredisko(s, "stredisko");
                    if (String.IsNullOrEmpty(strediska))
                    {
                        strediska = "'" + st + "'";
                    }
                    else
                    {
                        strediska += ", '" + st + "'";
                    }
                }
                sql += " AND p.kmen_str IN (" + strediska + ")";
            }
            #endregion
            sql += " ORDER BY p.os_cislo";

            // The anonymous prototype fixes the type of each column read back, and datum_vystupu
            // is nullable for people without a leave date. foto is filled only when ShowPhoto
            // returned true: for os_cislo 123 it is
            // ~/Obecne/EmployeePhoto.aspx?os_cislo=123&maxHeight=34&maxWidth=34, and otherwise it
            // is null.
            return SqlPrikaz.ExecuteToList(sql, true, new
            {
                os_cislo = 0m,
                prijmeni = String.Empty,
                jmeno = String.Empty,
                titul = String.Empty,
                ulice_trv = String.Empty,
                misto_trv = String.Empty,
                kmen_str = String.Empty,
                datum_nastupu = default(DateTime),
                datum_vystupu = default(DateTime?),
                mes = 0m
            })
            .Select(r => new
            {
                r.os_cislo,
                r.prijmeni,
                r.jmeno,
                r.titul,
                r.ulice_trv,
                r.misto_trv,
                r.kmen_str,
                r.datum_nastupu,
                r.datum_vystupu,
                foto = showFoto ? "~/Obecne/EmployeePhoto.aspx?os_cislo=" + r.os_cislo.ToString() + "&maxHeight=34&maxWidth=34" : null,
                r.mes
            }).ToDataTableFast();
        }

        /// <summary>
        /// Same as passing false, so only people whose start date is today or earlier are listed.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable ZamestnanciDDLB()
        {
            return ZamestnanciDDLB(false);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable ZamestnanciDDLB(bool budouci_nastupy)
        {
            DataTable data = new DataTable();
            data.Columns.Add("os_cislo", typeof(decimal));
            data.Columns.Add("cele_jmeno", typeof(string));
            data.Columns.Add("cele_jmeno_os_cislo", typeof(string));

            // With budouci_nastupy true the start-date test is dropped, so people starting after
            // today are included. People whose leave date is before today are excluded either way,
            // and rows come sorted by prijmeni, then jmeno.
            string command = "select os_cislo, prijmeni, jmeno from pracovnici where " +
                (!budouci_nastupy ? (" datum_nastupu <= " + SqlPrikaz.DateTimeToString(DateTime.Today) + " and ") : "") +
                " (datum_vystupu is null or datum_vystupu >= " +
                SqlPrikaz.DateTimeToString(DateTime.Today) + ") order by prijmeni, jmeno";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(command))
            {
                while (dr.Read())
                {
                    DataRow dataRow = data.NewRow(); ;
                    dataRow["os_cislo"] = GetNullOrData.GetDbDecimal(dr, 0);
                    // Null names become empty strings and both parts are trimmed. For example,
                    // prijmeni "A", jmeno "B" and os_cislo 42 give cele_jmeno "A B" and
                    // cele_jmeno_os_cislo "A B 42".
                    string prijmeni = GetNullOrData.GetString(dr, 1, "").Trim();
                    string jmeno = GetNullOrData.GetString(dr, 2, "").Trim();
                    dataRow["cele_jmeno"] = prijmeni + " " + jmeno;
                    dataRow["cele_jmeno_os_cislo"] = prijmeni + " " + jmeno + " " + dataRow["os_cislo"];
                    data.Rows.Add(dataRow);
                }
                dr.Close();
            }
            return data;
        }
    }
}
