/*
 * Builds a month-by-month table of kilometres for the vehicles assigned to an employee over a
 * period, and saves the monthly private and business kilometre entries. The select method reads
 * the assignments from slc_voz_prid and walks each one backward a month at a time. For each month
 * it combines the manually entered kilometres from slc_voz_km with the summed trip distances from
 * the travel records. When the assignment has a starting odometer reading, it also adds a running
 * odometer estimate. The update method writes one slc_voz_km row per vehicle, employee and month,
 * which is the row the select method later reads back.
 */
using System;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using System.Text;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// The DataObject attributes expose the class and its methods as select and update operations
    /// to design-time data-source tools.
    /// </summary>
    [System.ComponentModel.DataObject]
    public class SlcUjeteKm
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable UjeteKmVozidelPracovnika(decimal os_cislo, DateTime obd_od, DateTime obd_do)
        {
            // An employee number of zero is replaced by Globals.OsCisloNeboZastupovany, so callers
            // can pass 0 instead of an explicit number.
            if (os_cislo == 0) os_cislo = Globals.OsCisloNeboZastupovany;
            // The schema is built before the permission checks, so even the early returns give
            // back an empty table with all nine columns.
            DataTable dt = new DataTable("UjeteKmVozidelPracovnika");
            dt.Columns.Add("spz", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("souk_km", typeof(decimal));
            dt.Columns.Add("sluz_km", typeof(decimal));
            dt.Columns.Add("sc_km", typeof(decimal));
            dt.Columns.Add("tach_km", typeof(decimal));
            dt.Columns.Add("tach_km_poc", typeof(decimal));

            // Without the SluzebniCesty module or an active "SC UJETE KM" right, no rows are
            // produced.
            if (!Zakaznik.HasModul(AppModul.SluzebniCesty)) return dt;
            if (!Globals.RAActive("SC UJETE KM")) return dt;

            // An assignment is selected when it overlaps the period: it starts no later than
            // obd_do, and it has no end or ends no earlier than obd_od. The newest assignments
            // come first.
            string jmPrikaz = "select slc_vozidla.spz, slc_vozidla.nazev, slc_voz_prid.dat_od, slc_voz_prid.dat_do, slc_voz_prid.tach_km_poc " +
                " from slc_vozidla, slc_voz_prid where slc_vozidla.spz=slc_voz_prid.spz " +
                " and slc_voz_prid.os_cislo=@osc " +
                " and (slc_voz_prid.dat_od<=@obd_do) and (slc_voz_prid.dat_do is null or slc_voz_prid.dat_do>=@obd_od) " +
                " order by slc_voz_prid.dat_od desc";
            ParametryPrikazu prPar = new ParametryPrikazu 
                { 
                    new VelmeZo("osc", DbType.Decimal, os_cislo), 
                    new VelmeZo("obd_od", DbType.DateTime, obd_od), 
                    new VelmeZo("obd_do", DbType.DateTime, obd_do) 
                };
            using (IDataReader jmReader = SqlPrikaz.ExecuteReader(jmPrikaz, ref prPar))
            {
                while (jmReader.Read())
                {
                    string spz = jmReader.GetString(0);
                    string nazev = jmReader.GetString(1);
                    // A null start is replaced by obd_od, and a null (open) end by obd_do.
                    DateTime dat_od = AlriDor.Data.GetNullOrData.GetDateTime(jmReader, 2, obd_od);
                    DateTime dat_do = AlriDor.Data.GetNullOrData.GetDateTime(jmReader, 3, obd_do);
                    Decimal? poc_km = AlriDor.Data.GetNullOrData.GetDecimal(jmReader, 4);

                    // The assignment bounds are widened with PrvniDen and PosledniDen before they
                    // are clamped to the requested period.
                    dat_od = dat_od.PrvniDen();
                    DateTime dat_do2 = dat_do.PosledniDen();

                    DateTime od = dat_od;
                    DateTime doo = dat_do2;
                    // The clamping keeps the months produced inside both the assignment and the
                    // requested period.
                    if (od < obd_od) od = obd_od;
                    if (doo > obd_do) doo = obd_do;

                    // The loop starts at the month of the clamped end and moves backward. Because
                    // it is a do-while, each assignment yields at least one row.
                    DateTime mesic_run = doo.PrvniDen();
                    
                    do
                    {
                        // Each row starts with every kilometre column set to DBNull, so a month
                        // without data shows empty cells rather than zeros.
                        DataRow dr = dt.NewRow();
                        dr["spz"] = spz;
                        dr["nazev"] = nazev;
                        dr["os_cislo"] = os_cislo;
                        dr["datum"] = mesic_run;
                        dr["souk_km"] = DBNull.Value;
                        dr["sluz_km"] = DBNull.Value;
                        dr["sc_km"] = DBNull.Value;
                        dr["tach_km"] = DBNull.Value; // celkové najeté km
                        dr["tach_km_poc"] = DBNull.Value;

                        #region Soukrome a sluzebni km
                        Decimal? souk_km = null;
                        Decimal? sluz_km = null;

                        // The month row is found by an exact match on datum equal to mesic_run,
                        // which is the same key the update method writes.
                        string daKmPrikaz = "select souk_km, sluz_km from slc_voz_km where spz=@spz and os_cislo=@osc and datum=@mesic";
                        prPar = new ParametryPrikazu
                        { 
                            new VelmeZo("spz", DbType.String, spz), 
                            new VelmeZo("osc", DbType.Decimal, os_cislo), 
                            new VelmeZo("mesic", DbType.DateTime, mesic_run) 
                        };
                        using (IDataReader kmReader = SqlPrikaz.ExecuteReader(daKmPrikaz, ref prPar))
                        {
                            if (kmReader.Read())
                            {
                                souk_km = AlriDor.Data.GetNullOrData.GetDecimal(kmReader, 0);
                                sluz_km = AlriDor.Data.GetNullOrData.GetDecimal(kmReader, 1);

                                // A null column read from the database is stored as DBNull. A
                                // value is stored as the number.
                                dr["souk_km"] = souk_km == null ? (object)DBNull.Value : souk_km;
                                dr["sluz_km"] = sluz_km == null ? (object)DBNull.Value : sluz_km;
                            }
                        }

                        // najetych kilometru z hlavniho souboru cest
                        string daJm = "select sum(slc_prub.vzdalenost) from slc_vozidla, sluz_cesty, slc_prub " +
                            " where slc_vozidla.spz=@spz and slc_vozidla.spz=sluz_cesty.spz and sluz_cesty.os_cislo=@osc " +
                            " and slc_prub.ev_cislo=sluz_cesty.ev_cislo and slc_prub.vzdalenost is not NULL and slc_prub.udalost in('P','H') " +
                            " and slc_prub.dopr_prost=slc_vozidla.druh and slc_prub.datum>=@od and slc_prub.datum<=@do";
                        // The trip sum for this month covers mesic_run through
                        // mesic_run.PosledniDen(). It counts only events 'P' and 'H' whose
                        // transport type matches the vehicle's druh.
                        prPar = new ParametryPrikazu
                        { 
                            new VelmeZo("spz", DbType.String, spz), 
                            new VelmeZo("osc", DbType.Decimal, os_cislo), 
                            new VelmeZo("od", DbType.DateTime, mesic_run), 
                            new VelmeZo("do", DbType.DateTime, mesic_run.PosledniDen()) 
                        };
                        Decimal sc_km = SqlPrikaz.ExecuteScalar<Decimal>(daJm, 0, ref prPar);
                        // sc_km is always written as a number, never DBNull, even for a month with
                        // no trips.
                        dr["sc_km"] = sc_km;

                        Decimal? km_celkem = null;
                        // The odometer columns are filled only when the assignment has a starting
                        // reading (tach_km_poc).
                        if (poc_km != null)
                        {
                            // ujeta km k tomu mesici
                            prPar = new ParametryPrikazu
                            { 
                                new VelmeZo("spz", DbType.String, spz), 
                                new VelmeZo("osc", DbType.Decimal, os_cislo), 
                                new VelmeZo("od", DbType.DateTime, dat_od), 
                                new VelmeZo("do", DbType.DateTime, mesic_run.AddMonths(-1).PosledniDen()) 
                            };
                            // The same trip query is reused with a wider range, from the
                            // assignment start to the end of the previous month. This gives the
                            // trip kilometres driven before the current month.
                            Decimal km_sc_predch = SqlPrikaz.ExecuteScalar<Decimal>(daJm, 0, ref prPar);
                            
                            string daKmPocKm = "select sum(souk_km), sum(sluz_km) from slc_voz_km where spz=@spz and os_cislo=@osc and datum>=@od and datum<=@do";
                            prPar = new ParametryPrikazu 
                            { 
                                new VelmeZo("spz", DbType.String, spz), 
                                new VelmeZo("osc", DbType.Decimal, os_cislo), 
                                new VelmeZo("od", DbType.DateTime, dat_od), 
                                new VelmeZo("do", DbType.DateTime, mesic_run.AddMonths(-1).PosledniDen()) 
                            };
                            decimal sumaSouk = 0;
                            decimal sumaSluz = 0;
                            using (IDataReader kmReader = SqlPrikaz.ExecuteReader(daKmPocKm, ref prPar))
                            {
                                if (kmReader.Read())
                                {
                                    sumaSouk = AlriDor.Data.GetNullOrData.GetDecimal(kmReader, 0, 0);
                                    sumaSluz = AlriDor.Data.GetNullOrData.GetDecimal(kmReader, 1, 0);
                                }
                            }
                            // The odometer at the start of the month is the starting reading plus
                            // all earlier kilometres. For example, a reading of 10000 with 300
                            // private, 500 business and 200 trip kilometres gives 11000.
                            dr["tach_km_poc"] = (Decimal)poc_km + sumaSouk + sumaSluz + km_sc_predch;

                            // The month total is computed only when private kilometres were
                            // entered for this month. A missing business value counts as 0.
                            // Continuing the example with 50 private, no business and 120 trip
                            // kilometres gives 11170.
                            if (souk_km != null)
                            {
                                if (sluz_km == null) sluz_km = 0;

                                km_celkem = (Decimal)poc_km + sumaSouk + sumaSluz + km_sc_predch + (Decimal)souk_km + (Decimal)sluz_km + (decimal)sc_km;
                                dr["tach_km"] = km_celkem;
                            }
                        }
                        #endregion

                        dt.Rows.Add(dr);
                        // The loop steps back one month and stops once mesic_run falls before od.
                        mesic_run = mesic_run.AddMonths(-1);
                    }
                    while (mesic_run >= od);
                }
            }
            return dt;
        }

        #region UjeteKmVozidlaPracovnikaUpdate
        /// <summary>
        /// Inserts or updates the slc_voz_km row for one vehicle, employee and month. The key is
        /// the same spz, os_cislo and datum triple that the select method matches exactly.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public void UjeteKmVozidlaPracovnikaUpdate(string spz, decimal os_cislo, DateTime datum, decimal souk_km, decimal sluz_km)
        {
            string pokec;
            ParametryPrikazu prPar = new ParametryPrikazu 
            { 
                new VelmeZo("spz", DbType.String, spz), 
                new VelmeZo("osc", DbType.Decimal, os_cislo), 
                new VelmeZo("dat", DbType.DateTime, datum) 
            };
            // The count decides between UPDATE and INSERT. Both statements are built from the same
            // parameter names, bound afterwards.
            if (SqlPrikaz.ExecuteScalar<int>("select count(*) from slc_voz_km where spz=@spz and os_cislo=@osc and datum=@dat", ref prPar) > 0)
            {
                pokec = "UPDATE slc_voz_km SET souk_km=@souk_km, sluz_km=@sluz_km ";
                pokec += " WHERE spz=@spz and os_cislo=@osc and datum=@dat";
            }
            else
            {
                pokec = "INSERT into slc_voz_km (spz, os_cislo, datum, souk_km, sluz_km) VALUES (@spz, @osc, @dat, @souk_km, @sluz_km)";
            }
            // The parameter list is rebuilt so it also carries the two kilometre values that both
            // statements need.
            prPar = new ParametryPrikazu 
            { 
                new VelmeZo("spz", DbType.String, spz), 
                new VelmeZo("osc", DbType.Decimal, os_cislo), 
                new VelmeZo("dat", DbType.DateTime, datum), 
                new VelmeZo("souk_km", DbType.Decimal, souk_km), 
                new VelmeZo("sluz_km", DbType.Decimal, sluz_km) 
            };
            SqlPrikaz.ExecuteNonQuery(pokec, ref prPar, true);
        }
        #endregion UjeteKmVozidlaPracovnikaUpdate
    }
}
