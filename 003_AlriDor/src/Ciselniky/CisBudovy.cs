/*
 * Looks up buildings in the cis_budov table. Nazev returns one column for a single code. Ciselnik
 * builds a query with an optional code filter and maps the rows to Budova objects. GetBudova
 * reuses Ciselnik and keeps only the first result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky
{
    public class CisBudovy : CisBase
    {
        /// <summary>
        /// Returns the misto_vykonu column, not nazev_budovy, for the given code, using a
        /// parameterized scalar query.
        /// </summary>
        public override string Nazev(string cislo)
        {
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("kod_budovy", DbType.String, cislo));

            return SqlPrikaz.ExecuteScalarString("select misto_vykonu from cis_budov where kod_budovy = @kod_budovy", parametry);
        }


        public static List<Budova> Ciselnik(string kod_budovy = null)
        { 
            // WHERE 1=1 lets the optional AND clause be appended without changing the rest of the
            // query. If the code is null, empty or whitespace once trimmed, the filter is dropped
            // and every building is returned, ordered by name.
            string prikaz = "SELECT kod_budovy, nazev_budovy, misto_vykonu, kod_obce, nazev_obce, ulice, cislo, postcode, okres_lau, okres_nazev, stat FROM cis_budov WHERE 1=1 " +
                (string.IsNullOrEmpty(kod_budovy?.Trim()) ? "" : "AND kod_budovy = @kod_budovy ") +
                "ORDER BY nazev_budovy ";

            // The parameter is added even when the filter clause is omitted; its value is the
            // trimmed code.
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("kod_budovy", DbType.String, kod_budovy?.Trim())
            };

            System.Data.DataTable dt = SqlPrikaz.ExecuteCommand(prikaz, true,  ref parametry);
            // The property names of Budova match the selected column names one to one.
            var budovy = dt.ToList<Budova>();

            return budovy;
        }

        public static Budova GetBudova(string kod_budovy)
        {
            // For a null or blank code, Ciselnik applies no filter, so this returns the
            // alphabetically first building instead of null.
            var budovy = Ciselnik( kod_budovy );
            // Null when no row matches the code.
            var budova = budovy.FirstOrDefault();
            return budova;
        }


        // třída primárně pro popis budov
        public class Budova
        {
            public string kod_budovy { get; set; }
            public string nazev_budovy { get; set; }
            public string misto_vykonu { get; set; }
            public string kod_obce { get; set; }
            public string nazev_obce { get; set; }
            public string ulice { get; set; }
            public string cislo { get; set; }
            public string postcode { get; set; }
            public string okres_lau { get; set; }
            public string okres_nazev { get; set; }
            public string stat { get; set; }
        }
    }
}
