/*
 * Reads the activity codelist in cis_cinnosti. CinnostiProZemi lists activities for one country or
 * for all countries. Nazev resolves a single code to its meaning. ZemeSCinnostmi lists the
 * countries that have activities, with names joined from cis_st_prisl.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Security;
using Telerik.Web.UI;

namespace AlriDor.Ciselniky
{
    [Author("PH", "2013-11-21")]
    public class CisCinnosti : CisBase
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static TDataTable CinnostiProZemi(string zeme)
        {
            InputChecker.Text(zeme, 3, "zeme");

            TDataTable tab = new TDataTable() { Columns = { { "cislo", typeof(string) }, { "vyznam", typeof(string) } } };
            string prikaz = "";
            // A null or empty zeme lists every activity. Otherwise the value is inlined into the
            // SQL through SqlPrikaz.ValueToString rather than passed as a parameter.
            if (string.IsNullOrEmpty(zeme))
            {
                prikaz = "select cislo, vyznam from cis_cinnosti order by cislo";
            }
            else
            {
                prikaz = "select cislo, vyznam from cis_cinnosti where kod_zeme=" + SqlPrikaz.ValueToString(zeme) + " order by cislo";
            }
            // SetData fills the table from the query; the two columns are defined beforehand.
            tab.SetData(prikaz);
            return tab;
        }
        public override string Nazev(string cislo)
        {
            // Here the value returned by InputChecker.Text replaces cislo before the lookup.
            cislo = InputChecker.Text(cislo, 17, "cislo");

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("cislo", DbType.String, cislo));

            // When no row matches, the ?? "" turns the null into an empty string, so Trim runs
            // safely and the result is always a trimmed string.
            return (SqlPrikaz.ExecuteScalarString("select vyznam from cis_cinnosti where cislo = @cislo", parametry) ?? "").Trim();
        }
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static TDataTable ZemeSCinnostmi()
        {
            // Because cesky is fixed to true, the nazev column always takes the Czech name from
            // reader column 1.
            bool cesky = true;


            TDataTable tab = new TDataTable();
            tab.Columns.Add("kod_zeme", typeof(string));
            tab.Columns.Add("nazev", typeof(string));
            // The inner join on kod_znakovy leaves out countries that have no matching row in
            // cis_st_prisl, and DISTINCT removes repeated countries.
            using (IDataReader rd = SqlPrikaz.ExecuteReader("select DISTINCT A.kod_zeme,B.cesky,B.anglicky  from cis_cinnosti A, cis_st_prisl B where A.kod_zeme=B.kod_znakovy", (ParametryPrikazu)null))
            {
                // This row is added before the loop and never filled, so the table always starts
                // with one empty row. With no countries, that empty row is the only row.
                DataRow dr = tab.Rows.Add();
                while (rd.Read())
                {
                    dr = tab.Rows.Add();
                    dr["kod_zeme"] = GetNullOrData.GetString(rd, 0, "").Trim();
                    if (cesky)
                        dr["nazev"] = GetNullOrData.GetString(rd, 1, "").Trim();
                    else
                        dr["nazev"] = GetNullOrData.GetString(rd, 2, "").Trim();
                }
                rd.Close();
            }
            return tab;
        }
    }
}
