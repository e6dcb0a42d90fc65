/*
 * Static access to pt_prem_tabulka, which holds turnover thresholds (obrat) with their bonus
 * amounts (premie), keyed either by cis_pracmist or by os_cislo. Rows are inserted one threshold
 * at a time together with the template name, source file, insert timestamp and period. They are
 * deleted per key. GetPremiiKObratu returns the bonus of the highest threshold a given turnover
 * reaches.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using System;


using System.Linq;
using System.Web;

namespace AlriDor.ZakSpec.OdmenyJalritor;

public class PremTabulkaPT
{
    /// <summary>
    /// This overload fills cis_pracmist and leaves os_cislo out of the insert; the overload below
    /// does the reverse.
    /// </summary>
    public static void Insert(string cis_pm, decimal obrat, decimal premie, string sablona, string soubor, DateTime obdobi)
    {
        var sql = @"insert into pt_prem_tabulka (cis_pracmist, sablona, imp_soubor, obrat, premie, datum_cas, datum) values(@cis_pracmist, @sablona, @soubor, @obrat, @premie, @datum_cas, @datum)";
        var @params = new ParametryPrikazu
        {
                new VelmeZo("cis_pracmist", System.Data.DbType.String, cis_pm),
                new VelmeZo("obrat", System.Data.DbType.Decimal, obrat),
                new VelmeZo("premie", System.Data.DbType.Decimal, premie),
                new VelmeZo("sablona", System.Data.DbType.String, sablona),
                new VelmeZo("soubor", System.Data.DbType.String, soubor),
                new VelmeZo("datum_cas", System.Data.DbType.String, F_DateTime.DateTimeToString17(DateTime.Now)),
                new VelmeZo("datum", System.Data.DbType.Date, obdobi)
        };

        SqlPrikaz.ExecuteNonQuery(sql, true, @params);
    }

    public static void Insert(decimal os_cislo, decimal obrat, decimal premie, string sablona, string soubor, DateTime obdobi)
    {
        var sql = @"insert into pt_prem_tabulka (os_cislo, obrat, premie, sablona, imp_soubor, datum_cas, datum) values(@os_cislo, @obrat, @premie, @sablona, @soubor,@datum_cas, @datum)";
        var @params = new ParametryPrikazu
        {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("obrat", System.Data.DbType.Decimal, obrat),
                new VelmeZo("premie", System.Data.DbType.Decimal, premie),
                new VelmeZo("sablona", System.Data.DbType.String, sablona),
                new VelmeZo("soubor", System.Data.DbType.String, soubor),
                new VelmeZo("datum_cas", System.Data.DbType.String, F_DateTime.DateTimeToString17(DateTime.Now)),
                new VelmeZo("datum", System.Data.DbType.Date, obdobi)
        };

        SqlPrikaz.ExecuteNonQuery(sql, true, @params);
    }

    /// <summary>
    /// Removes every row for this cis_pracmist, whatever its datum.
    /// </summary>
    public static void Delete(string cis_pracmist)
    {
        var sql = @"delete from pt_prem_tabulka where cis_pracmist=@cis_pracmist";
        var @params = new ParametryPrikazu
        {
                new VelmeZo("cis_pracmist", System.Data.DbType.String, cis_pracmist)
        };

        SqlPrikaz.ExecuteNonQuery(sql, true, @params);
    }

    public static void Delete(decimal os_cislo)
    {
        var sql = @"delete from pt_prem_tabulka where os_cislo=@os_cislo";
        var @params = new ParametryPrikazu
        {
                new VelmeZo("os_cislo", System.Data.DbType.String, os_cislo)
        };

        SqlPrikaz.ExecuteNonQuery(sql, true, @params);
    }

    /// <summary>
    /// Looks only at rows keyed by cis_pracmist, across all periods. Example: with thresholds 0→0,
    /// 100000→5000 and 200000→8000, a turnover of 150000 matches 100000 and 0, the descending sort
    /// puts 100000 first, and the result is 5000. It returns 0 when no threshold is at or below
    /// obrat, or when premie is null.
    /// </summary>
    public static decimal GetPremiiKObratu(string cis_pracmist, decimal obrat)
    {
        decimal mzda;
        mzda = 0;

        var sql = @"select premie, obrat from pt_prem_tabulka where cis_pracmist=@cis_pracmist and obrat<=@obrat order by obrat desc ";
        var @params = new ParametryPrikazu
        {
                new VelmeZo("cis_pracmist", System.Data.DbType.String, cis_pracmist),
                new VelmeZo("obrat", System.Data.DbType.Decimal, obrat)
        };
        using (var r = SqlPrikaz.ExecuteReader(sql, @params))
        {
            if (r.Read())
            {
                mzda = GetNullOrData.GetDecimal(r, 0, 0m);
            }
        }
        return mzda;
    }
}
