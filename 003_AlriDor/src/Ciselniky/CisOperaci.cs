/*
 * Looks up operation names in the cis_operaci table. CelyNazev reads the name for a number within
 * a given activity and puts the number in front of it. Nazev fetches the name by number alone.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Obsluha číselníku Operace
    /// </summary>
    public class CisOperaci
    {
        public static string CelyNazev(string cislo, string cislo_cinnosti)
        {
            cislo = cislo.SafeTrim();
            string strSQL;

            strSQL = @"SELECT nazev FROM cis_operaci where cislo = @cislo and cislo_cinnosti=@cislo_cinnosti";
            string nazev = string.Empty;
            ParametryPrikazu pm = new ParametryPrikazu
            {
                new VelmeZo("cislo",DbType.String,cislo),
                new VelmeZo("cislo_cinnosti",DbType.String,cislo_cinnosti)
        };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSQL, ref pm))
            {
                // Only the first matching row is read; when nothing matches, nazev stays empty.
                if (dr.Read())
                {
                    nazev = GetNullOrData.GetString(dr, 0).Trim();
                }
            }
            // Joined with a bare hyphen, so number "12" with name "Sklad" gives "12-Sklad", and an
            // unknown number gives "12-".
            return cislo + "-" + nazev;
        }

        /// <summary>
        /// Nazev Operace
        /// </summary>
        /// <param name="cislo"></param>
        /// <returns></returns>
        public static string Nazev(string cislo)
        {
            return SqlPrikaz.ExecuteScalarString(SqlPrikaz.AddInParametr(@"SELECT nazev FROM cis_operaci where cislo = @cislo", "cislo", DbType.String, cislo), cislo, true);
        }
    }
}
