/*
 * Reads and writes rows of the priplatky table for a person given by os_cislo and cislo_pom, and
 * each method sends one SQL statement through SqlPrikaz. The dated Get passes its values as
 * command parameters. Insert, UpdateCastkuProKod and ExistsKod instead build the SQL text from
 * SqlPrikaz.ValueToString output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Extensions;
using System.Data.SqlClient;

namespace AlriDor.Obecne
{
    [AuthorAttribute("PH", "2012-01-11")]
    public class Priplatky
    {
        /// <summary>
        /// Vrací seznam aktuálních příplatků daného člověka
        /// </summary>
        public static List<Str_priplatky> Get(decimal os_cislo, short cislo_pom, DateTime? platne_ke_dni = null)
        {
            // A row counts as valid on the date when its start is on or before it and its end is
            // on or after it, and a null bound is open; for example, plati_od null with plati_do
            // the day before the date excludes the row.
            string query = "SELECT * FROM priplatky pr " +
                "WHERE pr.os_cislo = @os_cislo AND pr.cislo_pom = @cislo_pom AND " +
                "(pr.plati_od <= @platne_ke_dni OR pr.plati_od IS NULL) AND (pr.plati_do >= @platne_ke_dni OR pr.plati_do IS NULL)";

            // Without platne_ke_dni, the current period Globals.AktObdobi is used as the date.
            var prms = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("platne_ke_dni", DbType.DateTime, platne_ke_dni ?? Globals.AktObdobi),
            };
            return SqlPrikaz.ExecuteCommand(query, true, ref prms, null).ToList<Str_priplatky>();
        }
        public static List<Str_priplatky> Get(List<decimal> os_cislo)
        {
            // There is no validity-date filter here, so rows are returned whatever their plati_od
            // or plati_do.
            string query = "SELECT * FROM priplatky pr WHERE pr.os_cislo IN (@os_cislo)";

            var prms = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
            };
            return SqlPrikaz.ExecuteCommand(query, true, ref prms, null).ToList<Str_priplatky>();
        }
  
        /// <summary>
        /// provede insert nového příplatku v db
        /// </summary>
        public static void Insert(Str_priplatky str)
        {
            string query = "insert into priplatky(os_cislo, cislo_pom, kod, castka, disp_str, plati_od, plati_do) " +
                " values (" +
                      SqlPrikaz.ValueToString(str.os_cislo) + "," +
                      SqlPrikaz.ValueToString(str.cislo_pom) + "," +
                      SqlPrikaz.ValueToString(str.kod) + "," +
                      SqlPrikaz.ValueToString(str.castka) + "," +
                      SqlPrikaz.ValueToString(str.disp_str) + "," +
                      SqlPrikaz.ValueToString(str.plati_od) + "," +
                      SqlPrikaz.ValueToString(str.plati_do) + ")";

            SqlPrikaz.ExecuteNonQuery(query, true, null);
        }

        public static void UpdateCastkuProKod(decimal os_cislo, short cislo_pom,  Str_priplatky str)
        {
            // Changes castka and disp_str on every row matching the person, employment number and
            // kod taken from str, including rows with other validity ranges.
            string query = "update priplatky set " +
                " castka=" + SqlPrikaz.ValueToString(str.castka) + ", "  +
                "disp_str=" + SqlPrikaz.ValueToString(str.disp_str) +
                "  where os_cislo=" + SqlPrikaz.ValueToString(str.os_cislo) + 
                " and cislo_pom=" + SqlPrikaz.ValueToString(str.cislo_pom) +
                " and kod=" + SqlPrikaz.ValueToString(str.kod);

            SqlPrikaz.ExecuteNonQuery(query, true, null);
        }


        public static bool ExistsKod(decimal os_cislo, short cislo_pom, Str_priplatky str)
        {
            string query = "select count(*) from priplatky where " +
                " os_cislo=" + SqlPrikaz.ValueToString(os_cislo) +
                " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom) +
                " and kod=" + SqlPrikaz.ValueToString(str.kod);

            // True when at least one row with this kod exists, whatever its validity dates.
            return SqlPrikaz.ExecuteScalarInt16(query, 0) > 0;
        }

    }
}
