/*
 * Lists the required education or qualification codes valid today for each employee, as rows of
 * OsCislo, CisloPom, CisloVzdel and IdPracmist. One fixed SQL query is read row by row into a new
 * DataTable. Rows from the function requirements table carry no employment number or position,
 * while rows from job position attributes carry both.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro čtení dat ze skupiny dat VzdelavaniPozadovane.
    /// </summary>
    internal class VzdelavaniPozadovane : DataRead
    {
        public VzdelavaniPozadovane(APIType aAPIType) : base(aAPIType) { }

        /// <summary>
        /// Název skupiny dat.
        /// </summary>
        public override string ItemGroup => "VzdelavaniPozadovane";

        /// <summary>
        /// Provede načtení dat ze skupiny dat.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dataTable = new DataTable(ItemGroup);
            dataTable.Columns.Add("OsCislo", typeof(decimal));
            dataTable.Columns.Add("CisloPom", typeof(short));
            dataTable.Columns.Add("CisloVzdel", typeof(string));
            dataTable.Columns.Add("IdPracmist", typeof(int));

            // The UNION combines three sources. The first is requirements in pozadav_funk. The
            // second is non-empty values of 'dddw_osvedc%' attributes on the position an employee
            // currently holds in prac_postup. The third is values of those attributes on the
            // parent position (id_predka), taken only where the employee's own position has the
            // same attribute empty or flagged pripojit = 1. CONVERT(char(10), getdate(), 126) cuts
            // today to its yyyy-mm-dd part, so a period ending today still counts. UNION drops
            // duplicate rows, and result columns take the first branch's names, so hodnota is read
            // as c_skol.
            string sql = "SELECT os_cislo, NULL AS cislo_pom, c_skol, NULL AS id_pracmist FROM pozadav_funk WHERE(datum_od IS NULL OR datum_od <= CONVERT(char(10), getdate(), 126)) AND(datum_do IS NULL OR datum_do >= CONVERT(char(10), getdate(), 126)) UNION SELECT prac_postup.os_cislo, prac_postup.cislo_pom, prac_mist_atrib.hodnota, prac_postup.id_pracmist FROM prac_mist_atrib, atributy, prac_postup WHERE dddw LIKE 'dddw_osvedc%' AND prac_mist_atrib.cis_atributu = atributy.cis_atributu AND NOT hodnota IS NULL AND(prac_mist_atrib.platnost_od IS NULL OR prac_mist_atrib.platnost_od <= CONVERT(char(10), getdate(), 126)) AND(prac_mist_atrib.platnost_do IS NULL OR prac_mist_atrib.platnost_do >= CONVERT(char(10), getdate(), 126)) AND prac_postup.platnost_od <= CONVERT(char(10), getdate(), 126) AND(prac_postup.platnost_do IS NULL OR prac_postup.platnost_do >= CONVERT(char(10), getdate(), 126)) AND prac_mist_atrib.id_pracmist = prac_postup.id_pracmist UNION SELECT prac_postup.os_cislo, prac_postup.cislo_pom, pma.hodnota, prac_postup.id_pracmist FROM prac_mist_atrib pma, atributy a, prac_postup WHERE a.dddw LIKE 'dddw_osvedc%' AND pma.cis_atributu = a.cis_atributu AND prac_postup.platnost_od <= CONVERT(char(10), getdate(), 126) AND(prac_postup.platnost_do IS NULL OR prac_postup.platnost_do >= CONVERT(char(10), getdate(), 126)) AND pma.id_pracmist IN ( SELECT pm2.id_predka FROM prac_mist pm2, prac_mist_atrib pma2, atributy a2 WHERE a2.dddw LIKE 'dddw_osvedc%' AND pma2.cis_atributu = a2.cis_atributu AND pm2.id_pracmist = pma2.id_pracmist AND(pma.platnost_od IS NULL OR pma.platnost_od <= CONVERT(char(10), getdate(), 126)) AND(pma.platnost_do IS NULL OR pma.platnost_do >= CONVERT(char(10), getdate(), 126)) AND pma2.id_pracmist = prac_postup.id_pracmist AND(pma2.hodnota IS NULL OR pma2.pripojit = 1) ) AND pma.cis_atributu IN ( SELECT pma3.cis_atributu FROM prac_mist pm3, prac_mist_atrib pma3 WHERE pm3.id_pracmist = pma3.id_pracmist AND (pma.platnost_od IS NULL OR pma.platnost_od <= CONVERT(char(10), getdate(), 126)) AND(pma.platnost_do IS NULL OR pma.platnost_do >= CONVERT(char(10), getdate(), 126)) AND pma3.id_pracmist = prac_postup.id_pracmist AND(pma3.hodnota IS NULL OR pma3.pripojit = 1) )";

            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (dataReader.Read())
                {
                    DataRow dataRow = dataTable.NewRow();
                    decimal osCislo = dataReader.GetDecimal("os_cislo", decimal.Zero);
                    // CisloPom and IdPracmist are read as nullable because the pozadav_funk branch
                    // selects NULL for both.
                    short? cisloPom = dataReader.GetInt16("cislo_pom");
                    string cSkol = dataReader.GetString("c_skol", true);
                    int? idPracmist = dataReader.GetInt32("id_pracmist");

                    dataRow["OsCislo"] = osCislo;
                    // A DataRow rejects a plain null for these typed columns, so a missing value
                    // is stored as DBNull. The object cast lets ?? combine short? with DBNull.
                    dataRow["CisloPom"] = cisloPom ?? (object)DBNull.Value;
                    dataRow["CisloVzdel"] = cSkol;
                    dataRow["IdPracmist"] = idPracmist ?? (object)DBNull.Value;

                    dataTable.Rows.Add(dataRow);
                }
            }

            return dataTable;
        }
    }
}
