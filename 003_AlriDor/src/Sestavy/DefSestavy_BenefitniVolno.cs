/*
 * Builds a benefit-leave report for the current period, with one row per benefit item of each
 * employee and employment relation. Only employees whose home cost center is in the given list are
 * included. Retrieve(string) packs the cost-center list into RetrieveArgs. DataBind reads active
 * employment relations and skips those the row-level rights reject. For each remaining relation,
 * it asks BenefitniVolno for its items and copies their balances into the table.
 */
using AlriDor.Personal;
using AlriDor.Extensions;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Sestavy
{
    public class DefSestavy_BenefitniVolno : SestavaParent
    {
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string stred)
        {
            // An empty list is replaced by a single quoted 0, so the query gets one parameter
            // instead of an empty IN list.
            if(string.IsNullOrEmpty(stred))
            {
                stred = "'0'";
            }
            RetrieveArgs args = new RetrieveArgs();
            args.KmenStr = stred;
            return Retrieve(args);
        }

        /// <summary>
        /// The column names here must match the names DataBind writes into each row.
        /// </summary>
        public override SestavaSloupce GetSloupce() 
        {
            return new SestavaSloupce {{ "os_cislo", typeof(decimal) },
            { "prijmeni", typeof(String) },
            { "jmeno", typeof(String) },
            { "titul", typeof(String) },
            { "cislo_pom",typeof(short)},
            { "prac_str",typeof(String) },
            { "kod",typeof(int) },
            { "nazev",typeof(String) },
            { "jednotka", typeof(String) },
            { "zust_minul", typeof(decimal) },
            { "narok_letos", typeof(decimal) },            
            { "narok_celkem", typeof(decimal) },
            { "cerpano", typeof(decimal) },
            { "zustatek", typeof(decimal) },
            { "schvaleno", typeof(decimal) } };

        }

        protected override DataTable DataBind(RetrieveArgs args)
        {

            AlriDor.Prava.RadkovePrava rPrava = Globals.RadkovePrava;
            // The period is always the global current period, not a date from the arguments.
            DateTime datumOd = Globals.AktObdobi;
            DateTime datumDo = datumOd.PosledniDen();
           
            string stred = args.KmenStr;
            if (string.IsNullOrEmpty(stred))
            {
                // Used when DataBind runs with an empty KmenStr; through Retrieve(string) the list
                // is never empty.
                stred = "'-1'";
            }

            // nacist osobních čísel
            Data.ParametryPrikazu param = new Data.ParametryPrikazu();
            // Turns the comma-separated list into named parameters and returns their placeholders
            // for the IN clause.
            string strediska = _inParametry(stred, param, "str");
            // Both the person and the employment relation must overlap the month, while the dates
            // are formatted directly into the text and the cost centers go in as parameters.
            using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(
                "select p.os_cislo, z.prijmeni, z.jmeno, z.titul, p.cislo_pom, p.prac_str from prac_pom p, pracovnici z" +
                " where p.os_cislo = z.os_cislo " +
                "and z.datum_nastupu <= " + Data.SqlPrikaz.DateTimeToString(datumDo) +
                " and (z.datum_vystupu >= " + Data.SqlPrikaz.DateTimeToString(datumOd) + "" +
                " or z.datum_vystupu is null) " +
                "and p.datum_nastupu <= " + Data.SqlPrikaz.DateTimeToString(datumDo) +
                " and (p.datum_ukonc >= " + Data.SqlPrikaz.DateTimeToString(datumOd) + " or p.datum_ukonc is null) " +
                "and z.kmen_str in(" + strediska + ") order by p.os_cislo, p.cislo_pom", param))
            {
                while (reader.Read())
                {
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(reader, "os_cislo", decimal.Zero);
                    short cislo_pom = Data.GetNullOrData.GetInt16(reader, "cislo_pom", 0);

                    // kontrola práv
                    if (!rPrava.OsCislo(os_cislo, cislo_pom))
                    {
                        continue;
                    }

                    // přístupový modul
                    BenefitniVolno benFond = new BenefitniVolno(os_cislo, cislo_pom);                   

                    // A relation with no benefit items produces no row, and one with several items
                    // produces one row per item.
                    foreach(var ben in benFond.BenefitniVolnaInfo(true))
                    {
                        // vytvorit nový záznam
                        DataRow nr = Table.Rows.Add();
                        // načíst údaje
                        nr["os_cislo"] = os_cislo;
                        nr["cislo_pom"] = cislo_pom;
                        nr["prijmeni"] = Data.GetNullOrData.GetDbString(reader, "prijmeni", true);
                        nr["jmeno"] = Data.GetNullOrData.GetDbString(reader, "jmeno", true);
                        nr["titul"] = Data.GetNullOrData.GetDbString(reader, "titul", true);
                        nr["prac_str"] = Data.GetNullOrData.GetDbString(reader, "prac_str", true);
                        nr["kod"] = ben.Kod;
                        nr["nazev"] = ben.Nazev;
                        nr["jednotka"] = ben.Jednotka;
                        nr["zust_minul"] = ben.ZustatekMin;
                        nr["narok_letos"] = ben.NarokAktualni;
                        // The total entitlement is last year's remainder plus this year's
                        // entitlement, for example 2 + 5 = 7.
                        nr["narok_celkem"] = ben.ZustatekMin + ben.NarokAktualni;
                        // The drawn amount adds the draw so far to the draw in the current period.
                        nr["cerpano"] = ben.Cerpano + ben.CerpanoAktOdbobi;
                        nr["zustatek"] = ben.Zustatek;
                        nr["schvaleno"] = ben.Pozadavky_Schvaleno;
                    }

                }
                reader.Close();
            }
            return Table;
        }

        private static string _inParametry(string seznam, Data.ParametryPrikazu param, string prefix)
        {
            List<string> nazvy = new List<string>();
            foreach (string polozka in seznam.Split(','))
            {
                string hodnota = polozka.Trim();
                if (hodnota.Length >= 2 && hodnota[0] == '\'' && hodnota[hodnota.Length - 1] == '\'')
                {
                    hodnota = hodnota.Substring(1, hodnota.Length - 2).Replace("''", "'");
                }
                string nazev = prefix + nazvy.Count;
                param.Add(new Data.VelmeZo(nazev, DbType.String, hodnota));
                nazvy.Add("@" + nazev);
            }
            return string.Join(",", nazvy);
        }

    }

}
