/*
 * Reads and interprets employment contracts stored in prac_pom. SetData turns one column value at
 * a time into fields of a Contract, and translates external codes into core ids through CoreZprac.
 * The other methods query one contract, or an employee's contracts, by personal number and
 * contract number. When nothing is found they return 0, false or null.
 */
using System;
using System.Data;
using VelreLia.VIV.Core.Service;
using AlriDor.Data;
using AlriDor.Funkce;

namespace BelnoTro
{
    public class PracovniPomer
    {
        public Contract SetData(string dbSloupec, string hodnota, Contract pracPom)
        {
            // Trimming is done once here for all columns. A null value is kept, so the date and
            // place branches can map it to null.
            if (hodnota != null) hodnota = hodnota.Trim();
            switch (dbSloupec)
            {
                case "os_cislo":
                    // A null or non-numeric value makes int.Parse throw, as it does in the
                    // cislo_pom and zk_doba branches.
                    pracPom.EmployeeID = CoreZprac.GetEmployeeID(int.Parse(hodnota));
                    break;
                case "cislo_pom":
                    pracPom.ContractNumber = int.Parse(hodnota);
                    break;
                case "datum_nastupu":
                    // An empty or null date clears the field instead of failing in DateTime.Parse.
                    if (hodnota == null || hodnota == "") { pracPom.ContractDate = null; break; }
                    pracPom.ContractDate = DateTime.Parse(hodnota);
                    break;
                case "datum_skut_nast":
                    if (hodnota == null || hodnota == "") { pracPom.StartDate = null; break; }
                    pracPom.StartDate = DateTime.Parse(hodnota);
                    break;
                case "datum_ukonc":
                    if (hodnota == null || hodnota == "") { pracPom.DismissDate = null; break; }
                    pracPom.DismissDate = DateTime.Parse(hodnota);
                    break;
                case "zk_doba":
                    pracPom.ProbationTerm = int.Parse(hodnota);
                    break;
                case "id_pracmist":
                    if (hodnota == null || hodnota == "") { pracPom.JobTitleID = null; break; }
                    // The column holds the place's external code, which is resolved to the core
                    // JobTitle. If no JobTitle is found, JobTitleID keeps its previous value.
                    JobTitle PracMiO = CoreZprac.GetJobTitleByJobTitleExtCode(Int32.Parse(hodnota));
                    if (PracMiO == null) break;
                    pracPom.JobTitleID = PracMiO.JobTitleID;
                    break;
                case "druh_pom":
                    pracPom.ContractTypeID = CoreZprac.GetContractTypeID(hodnota);
                    break;
                case "doba_uvazku":
                    pracPom.WorkLoadTypeID = CoreZprac.GetWorkLoadTypeID(hodnota);
                    break;
                case "prac_str":
                    pracPom.DepartmentID = CoreZprac.GetDepartmentID(hodnota);
                    break;
            }
            return pracPom;

        }

        /// <summary>
        /// zk_doba is read as the probation end date, not as a length. The result is the number of
        /// months from the start date to that date. If either date is null or no row matches, 0 is
        /// returned. If several rows match, the last one read is used.
        /// </summary>
        public int ZkusDobaMes(int os_cislo, short cislo_pom)
        {
            int zk_doba = 0;
            IDataReader drd = null;
            {
                try
                {
                    string sql = "SELECT zk_doba, datum_nastupu FROM prac_pom WHERE os_cislo = " + os_cislo + " AND cislo_pom = " + cislo_pom;
                    drd = SqlPrikaz.ExecuteReader(sql);
                    while (drd.Read())
                    {
                        DateTime? zk_doba_max = GetNullOrData.GetDateTime(drd, "zk_doba");
                        DateTime? datum_nastupu = GetNullOrData.GetDateTime(drd, "datum_nastupu");
                        if (zk_doba_max != null && datum_nastupu != null)
                        {
                            zk_doba = F_DateTime.MonthsAfter((DateTime)datum_nastupu, (DateTime)zk_doba_max);
                        }
                    }
                }
                finally
                {
                    // The reader is closed and disposed even if the query or the date conversion
                    // throws.
                    if (drd != null)
                    {
                        if (drd.IsClosed == false)
                            drd.Close();
                        drd.Dispose();
                    }
                }
            }

            return zk_doba;
        }

        public bool MaZamestnanecPracPom(int aOsCislo)
        {
            bool bMaPracPom = false;
            string dtAktual = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // A contract counts as active today when it started on or before today, or has no
            // start date, and it also has no end date or ends today or later. Any such row makes
            // the result true.
            if (SqlPrikaz.ExecuteScalar("SELECT os_cislo FROM prac_pom WHERE os_cislo = " + aOsCislo + " AND ((datum_nastupu <= " + dtAktual + " or datum_nastupu is NULL) AND (datum_ukonc is null or datum_ukonc >= " + dtAktual + "))") != null)
            {
                bMaPracPom = true;
            }
            return bMaPracPom;
        }

        public bool MaZamestnanecPracPom_i_budouci(int aOsCislo)
        {
            bool bMaPracPom = false;
            string dtAktual = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // Unlike the method above, the start date is not checked, so contracts that begin in
            // the future also count.
            if (SqlPrikaz.ExecuteScalar("SELECT os_cislo FROM prac_pom WHERE os_cislo = " + aOsCislo + " AND (datum_ukonc is null OR datum_ukonc >= " + dtAktual + ")") != null)
            {
                bMaPracPom = true;
            }
            return bMaPracPom;
        }

        public DateTime? DatumUkonceniPracPom(int aOsCislo, short aCisloPom)
        {
            DateTime? dtDatumUkonceni = null;

            object o = SqlPrikaz.ExecuteScalar("SELECT datum_ukonc FROM prac_pom WHERE os_cislo = " + aOsCislo + " AND cislo_pom = " + aCisloPom);
            // Both a missing row and a database NULL give null.
            if (o != System.DBNull.Value && o != null)
            {
                dtDatumUkonceni = Convert.ToDateTime(o);
            }
            return dtDatumUkonceni;
        }
        public DateTime? DatumNastupuPracPom(int aOsCislo, short aCisloPom)
        {
            DateTime? dtDatumNastupu = null;

            object o = SqlPrikaz.ExecuteScalar("SELECT datum_nastupu FROM prac_pom WHERE os_cislo = " + aOsCislo + " AND cislo_pom = " + aCisloPom);
            if (o != System.DBNull.Value && o != null)
            {
                dtDatumNastupu = Convert.ToDateTime(o);
            }
            return dtDatumNastupu;
        }
    }
}
