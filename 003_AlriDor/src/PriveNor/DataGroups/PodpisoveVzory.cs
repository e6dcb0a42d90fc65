/*
 * Returns one row per stored signature image in obrazky whose typ_obrazku is 'podpisový vzor'.
 * Each row gives OsCislo, the image format and, when requested, the image bytes in Base64. The
 * bytes are fetched by a separate query per row, and only when Podpis is among the read items or
 * the search items. A listing without Podpis therefore loads no blobs.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PodpisoveVzory : DataRead
    {
        public PodpisoveVzory(APIType aAPIType) : base(aAPIType)
        { }
        public override string ItemGroup
        {
            get { return "PodpisoveVzory"; }
        }
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable ovGetData = new DataTable();
            ovGetData.Columns.Add("OsCislo", typeof(decimal));
            ovGetData.Columns.Add("Podpis", typeof(string));
            ovGetData.Columns.Add("PodpisFormat", typeof(string));

            string sqlGetData = "SELECT os_cislo, format_obrazku FROM obrazky WHERE typ_obrazku = 'podpisový vzor'";

            bool boolRequestedObraz = ReadItems.Exists(x => x.ItemName == "Podpis") || SearchCondition.ItemList.Exists(x => x.ItemName == "Podpis");         
            if (IsSearchCondition)
            {
                // os_cislo search parameters are set to DbType.String, the same type the per-row
                // image query uses for os_cislo.
                foreach(VelmeZo param in SearchCondition.CommandParameters)
                {
                    if (param.NazevParametru.Contains("os_cislo"))
                        param.Typ = DbType.String;
                }

                sqlGetData = sqlGetData + " AND " + SearchCondition.SQLWhereClause;
            }
       
            using (IDataReader rdrGetData = SqlPrikaz.ExecuteReader(sqlGetData, SearchCondition.CommandParameters))
            {
                while (rdrGetData.Read())
                {
                    DataRow rwGetData = ovGetData.NewRow();
                    decimal OsCislo;
                    // os_cislo is read as text, and a row whose value does not parse as a decimal
                    // is skipped entirely.
                    if (decimal.TryParse(GetNullOrData.GetString(rdrGetData, "os_cislo"), out OsCislo))
                    {
                        rwGetData["OsCislo"] = OsCislo;
                        
                        string PodpisFormat = GetNullOrData.GetString(rdrGetData, "format_obrazku");
                        rwGetData["PodpisFormat"] = PodpisFormat;

                        if (boolRequestedObraz)
                        {
                            // The parsed number is bound as a string parameter, and the parameters
                            // are passed by ref. A null blob leaves Podpis null; otherwise the
                            // bytes are Base64-encoded.
                            ParametryPrikazu pars = new ParametryPrikazu() { new VelmeZo("os_cislo", DbType.String, OsCislo) };
                            byte[] blData = SqlPrikaz.ExecuteScalarBlob("SELECT data_obrazku FROM obrazky WHERE typ_obrazku = 'podpisový vzor' AND os_cislo = @os_cislo", ref pars);
                            string strData = (blData == null ? null : Convert.ToBase64String(blData));
                            rwGetData["Podpis"] = strData;
                        }
                        ovGetData.Rows.Add(rwGetData);
                    }
                }
            }         
            return ovGetData;
        }
    }
}
