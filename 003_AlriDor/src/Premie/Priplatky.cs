/*
 * Loads surcharges that overlap one calendar month from the database, together with each worker's
 * name and the code's meaning, optionally filtered by worker numbers, codes and algorithm codes.
 * The single-worker overload delegates to the list overload and then narrows by relation number.
 * Periodic rows are kept only in months a whole number of periods after their start month, and
 * every result is stamped with the month's first day.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Premie
{
    public class Priplatky
    {
        public static List<Priplatek> GetPriplatkyVObdobi(DateTime obdobi, decimal os_cislo, short? cislo_pom, List<short> kody, List<short> algoritmy)
        {
            List<Priplatek> vysledek = GetPriplatkyVObdobi(obdobi, new List<decimal>() { os_cislo }, kody, algoritmy);
            // A null cislo_pom keeps every relation of the worker.
            if (cislo_pom != null)
                vysledek = vysledek.FindAll(x => x.cislo_pom == cislo_pom);
            return vysledek;
        }
        public static List<Priplatek> GetPriplatkyVObdobi(DateTime obdobi, List<decimal> os_cisla, List<short> kody, List<short> algoritmy, bool pouze_aktualni_periody = true)
        {
            // A row overlaps the month when it starts by the month's last day and ends on or after
            // its first day, with a null bound treated as open.
            obdobi = obdobi.PrvniDen();
            DateTime obdobi_konec = obdobi.PosledniDen();
            // Each optional filter is appended only when its list is not null, so a null list
            // means no restriction on that column.
            string sql = "SELECT p.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, p.kod, mp.vyznam AS nazev, p.castka, p.castka_cizi, p.kurz_cizi, p.plati_od, p.plati_do, p.perioda " +
                         "FROM priplatky p " +
                            "INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo " +
                            "INNER JOIN ciselnik mp ON mp.kod = p.kod " +
                         "WHERE (p.plati_od <= @obdobi_konec OR p.plati_od IS NULL) AND (p.plati_do >= @obdobi OR p.plati_do IS NULL) " +
                            (os_cisla != null ? "AND p.os_cislo IN (@os_cisla) " : "") +
                            (kody != null ? "AND p.kod IN (@kody) " : "") +
                            (algoritmy != null ? "AND mp.cis_alg IN (@algoritmy)" : "");
            ParametryPrikazu parametry = new ParametryPrikazu() {
                new VelmeZo("obdobi", System.Data.DbType.DateTime, obdobi),
                new VelmeZo("obdobi_konec", System.Data.DbType.DateTime, obdobi_konec),
                new VelmeZo("os_cisla", System.Data.DbType.Decimal, os_cisla),
                new VelmeZo("kody", System.Data.DbType.Int16, kody),
                new VelmeZo("algoritmy", System.Data.DbType.Int16, algoritmy)
            };
            List<Priplatek> priplatky = SqlPrikaz.ExecuteCommand(sql, true, ref parametry).ToList<Priplatek>();
            if (pouze_aktualni_periody)
            {
                priplatky = priplatky.FindAll(x => {
                    // Rows without a start date or period are always kept, and a zero period drops
                    // the row. Example: a start in January and period 2 give a 2-month difference
                    // in March, so the row is kept there, but not in February.
                    if (x.plati_od != null && x.perioda != null)
                        return x.perioda != 0 && ((obdobi.Month - x.plati_od.Value.Month + 12 * (obdobi.Year - x.plati_od.Value.Year)) % x.perioda == 0);
                    return true;
                } );
            }
            // Set after filtering, always to the first day of the month.
            priplatky.ForEach(x => { x.obdobi = obdobi; });
            return priplatky;
        }
    }
    public class Priplatek
    {
        public decimal? os_cislo { get; set; }
        public short? cislo_pom { get; set; }
        public string jmeno { get; set; }
        public string prijmeni { get; set; }
        public DateTime? obdobi { get; set; }
        public short kod { get; set; }
        public string nazev { get; set; }
        decimal? _castka;
        public decimal? castka {
            get {
                // The foreign amount times its rate wins over the stored value. For example, 100
                // at rate 25 gives 2500.
                if (castka_cizi != null && kurz_cizi != null)
                    return castka_cizi * kurz_cizi;            
                return _castka;
            }
            set { _castka = value; }
        }
        public decimal? castka_cizi { get; set; }
        public decimal? kurz_cizi { get; set; }
        public DateTime? plati_od { get; set; }
        public DateTime? plati_do { get; set; }
        public short? perioda { get; set; }
    }
}
