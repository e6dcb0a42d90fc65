/*
 * Produces a read-only table by joining chr_rozpad with cis_operaci on r.dim4 = o.cislo. Each
 * joined row yields ZpetneHlaseni from kumul_ukazatel, the date, the minutes, Pracoviste and a
 * ContractNumber combined from os_cislo and cislo_pom.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro přístup k datům skupiny PrenosHodinEngineering.
    /// </summary>
    internal class PrenosHodinEngineering : DataRead
    {
        #region Konstruktory
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public PrenosHodinEngineering(APIType aAPIType) : base(aAPIType)
        {

        }
        #endregion

        #region Vlastnosti
        /// <summary>
        /// Hodnota atributu PrenosHodinEngineering.
        /// </summary>
        public override string ItemGroup
        {
            get { return "PrenosHodinEngineering"; }
        }
        #endregion

        #region Metody
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable vDataTable = new DataTable("PrenosHodinEngineering");
            vDataTable.Columns.Add("ZpetneHlaseni", typeof(String));
            vDataTable.Columns.Add("ContractNumber", typeof(decimal));
            vDataTable.Columns.Add("Datum", typeof(DateTime));
            vDataTable.Columns.Add("Minuty", typeof(Int16));
            vDataTable.Columns.Add("Pracoviste", typeof(String));

            // The query has no condition beyond the join, so every joined row is returned.
            string vSql = "SELECT r.os_cislo, r.cislo_pom, r.datum, r.minuty, o.kumul_ukazatel, o.pracoviste FROM chr_rozpad r, cis_operaci o " +
                          "WHERE r.dim4 = o.cislo";

            // using disposes the reader even when reading a row throws.
            using (IDataReader vReader = SqlPrikaz.ExecuteReader(vSql, null))
            {
                while (vReader.Read())
                {
                    // NULL values fall back to the given defaults: 0 for os_cislo and minuty, -1
                    // for cislo_pom and DateTime.MinValue for datum.
                    decimal vOsCislo = GetNullOrData.GetDecimal(vReader, "os_cislo", 0);
                    Int16 vCisloPom = GetNullOrData.GetInt16(vReader, "cislo_pom", -1);
                    string vZpetneHlaseni = GetNullOrData.GetString(vReader, "kumul_ukazatel");
                    DateTime vDatum = GetNullOrData.GetDateTime(vReader, "datum", DateTime.MinValue);
                    Int16 vMinuty = GetNullOrData.GetInt16(vReader, "minuty", 0);
                    string vPracoviste = GetNullOrData.GetString(vReader, "Pracoviste");
                   
                    decimal vContractNumber = GetContractNumber(vOsCislo, vCisloPom);
                    
                    DataRow vDataRow = vDataTable.NewRow();
                    vDataRow["ZpetneHlaseni"] = vZpetneHlaseni;
                    vDataRow["ContractNumber"] = vContractNumber;
                    vDataRow["Datum"] = vDatum;
                    vDataRow["Minuty"] = vMinuty;
                    vDataRow["Pracoviste"] = vPracoviste;
                    vDataTable.Rows.Add(vDataRow);
                }
            }

            return vDataTable;
        }
        #endregion

        #region Utility metody
        /// <summary>
        /// Získání čísla smlouvy z osobního čísla a čísla pracovního poměru.
        /// </summary>
        public decimal GetContractNumber(decimal aOsCislo, Int16 aCisloPom)
        {
            // Appends the employment number, left-padded to two digits, to the personal number:
            // 1234 and 5 give 123405, and 1234 and 12 give 123412. A three-digit number such as
            // 123 is appended unpadded, giving 1234123.
            string vCisloPomString = aCisloPom.ToString().PadLeft(2, '0');
            return Convert.ToDecimal(aOsCislo.ToString() + vCisloPomString);
        }
        #endregion
    }
}
