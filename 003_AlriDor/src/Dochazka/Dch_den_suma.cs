/*
 * Stores, deletes and reads per-day attendance summaries in the dch_den_suma table, one row per
 * os_cislo, cislo_pom and datum, grouped by a period date obdobi. Insert caps the minute counters
 * at two days, turns the planned and reported shift ranges into string columns and sends one
 * parameterized insert per row. The list overload simply calls it once per item. Rows can be
 * deleted by a date range, by period or by id_poz. Exists and GetSaldo are built on the
 * period-based Retrieve, and a second Retrieve selects by up to two date intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using AlriDor.Data;

using AlriDor.Funkce;
using Itenso.TimePeriod;

namespace AlriDor.Dochazka
{
    [Author("AB", "2014-10-29")]
    public class Dch_den_suma
    {
        /// <summary>
        /// Writes one summary row. It changes the minute fields of the passed object in place
        /// before binding, so the caller sees the capped values afterwards.
        /// </summary>
        public static void Insert(Str_dch_den_suma str)
        {
            // TimeSpan.FromDays(2).TotalMinutes is 2880, so no capped counter can be stored above
            // 2880 minutes.
            System.TimeSpan maxTime = TimeSpan.FromDays(2);  //maximální délka směny 48 hodin - filtruju určité chyby v datech

            // Only values above the cap change. For example, odprac 3000 becomes 2880, while 2880,
            // smaller values and negatives pass through untouched.
            if (str.odprac > maxTime.TotalMinutes) { str.odprac = (int)maxTime.TotalMinutes; }
            if (str.odpoledni > maxTime.TotalMinutes) { str.odpoledni = (int)maxTime.TotalMinutes; }
            if (str.nocni > maxTime.TotalMinutes) { str.nocni = (int)maxTime.TotalMinutes; }
            if (str.absence > maxTime.TotalMinutes) { str.absence = (int)maxTime.TotalMinutes; }
            if (str.prestavky > maxTime.TotalMinutes) { str.prestavky = (int)maxTime.TotalMinutes; }
            if (str.odpoledni > maxTime.TotalMinutes) { str.odpoledni = (int)maxTime.TotalMinutes; }
            if (str.pohotovost > maxTime.TotalMinutes) { str.pohotovost = (int)maxTime.TotalMinutes; }
            // rozdil is the last capped field. fond, saldo, prescas and the meal counters are
            // written exactly as given.
            if (str.rozdil > maxTime.TotalMinutes) { str.rozdil = (int)maxTime.TotalMinutes; }

            // These stay null when no planned shift is set, so pl_sm_od and pl_sm_do are inserted
            // as null.
            string pl_od = null;
            string pl_do = null;


            // A shift that is null, or that compares unequal to nothing when checked against a
            // freshly constructed TimeRange, is treated as "no shift". In that case its two
            // columns are left null.
            if (str.pl_smena != null && str.pl_smena != new TimeRange() )   
            {
                // Start and end are stored as text produced by DateTimeToString15, not as date
                // columns.
                pl_od = F_DateTime.DateTimeToString15(str.pl_smena.Start);
                pl_do = F_DateTime.DateTimeToString15(str.pl_smena.End);
            }

            string vyk_od = null;
            string vyk_do = null;

            // Same rule as the planned shift: a null or default TimeRange leaves vyk_sm_od and
            // vyk_sm_do null.
            if (str.vyk_smena != null && str.vyk_smena != new TimeRange())
            {
                vyk_od = F_DateTime.DateTimeToString15(str.vyk_smena.Start);
                vyk_do = F_DateTime.DateTimeToString15(str.vyk_smena.End);
            }

            // Each parameter name must match a @placeholder in the insert below. svatek is stored
            // as 1 or 0. The unnamed VelmeZoDatum supplies @datum, the same name the Retrieve
            // query relies on when it is given obdobi.
            ParametryPrikazu par = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(str.os_cislo),
                new VelmeZoCisloPom(str.cislo_pom),
                new VelmeZo("fond", DbType.Int32, str.fond),
                new VelmeZo("svatek", DbType.Int32, str.svatek ? 1 : 0),
                new VelmeZo("odprac", DbType.Int32, str.odprac),
                new VelmeZo("odpoledni", DbType.Int32, str.odpoledni),
                new VelmeZo("nocni", DbType.Int32, str.nocni),
                new VelmeZo("absence", DbType.Int32, str.absence),
                new VelmeZo("prestavky", DbType.Int32, str.prestavky),
                new VelmeZo("pohotovost", DbType.Int32, str.pohotovost),
                new VelmeZo("rozdil", DbType.Int32, str.rozdil),
                new VelmeZo("saldo", DbType.Int32, str.saldo),
                new VelmeZo("prescas", DbType.Int32, str.prescas),
                new VelmeZo("id_poz", DbType.Int32, str.id_poz),
                new VelmeZo("pl_sm_od", DbType.String, pl_od),
                new VelmeZo("pl_sm_do", DbType.String, pl_do),
                new VelmeZo("vyk_sm_od", DbType.String, vyk_od),
                new VelmeZo("vyk_sm_do", DbType.String, vyk_do),
                new VelmeZo("stravenky", DbType.Int32, str.stravenky),
                new VelmeZo("strav_castka", DbType.Decimal, str.stravenkyCastka),
                new VelmeZo("stravne_sr", DbType.Int32, str.stravne_sr),
                new VelmeZo("stravne_ob", DbType.Int32, str.stravne_ob),
                new VelmeZo("stravne_so", DbType.Int32, str.stravne_so),
                new VelmeZo("stravne_sn", DbType.Int32, str.stravne_sn),

                new VelmeZoInt32("zkr_vykazano", str.zkr_vykazano),
                new VelmeZoInt32("zkr_rozdil", str.zkr_rozdil),
                new VelmeZoInt32("zkr_nad_fond", str.zkr_nad_fond),
                new VelmeZoInt32("zkr_prescas", str.zkr_prescas),

                new VelmeZoDatum(str.datum),

                new VelmeZoDatum("obdobi", str.obdobi),

                new VelmeZoInt32("hc", str.HC)
            };

            // The column list and the values list are paired by position. Adding a column means
            // adding it to both lists and adding a matching parameter above.
            SqlPrikaz.ExecuteNonQuery(@"insert into dch_den_suma (os_cislo, cislo_pom, fond, svatek, odprac, odpoledni, nocni, absence, prestavky, pohotovost, rozdil, saldo, prescas,
                    stravenky, strav_castka, stravne_sr, stravne_ob, stravne_so, stravne_sn,
                    id_poz, datum, obdobi, pl_sm_od, pl_sm_do, vyk_sm_od, vyk_sm_do, 
                    zkr_vykazano, zkr_rozdil, zkr_nad_fond, zkr_prescas, hc                    ) 
                values (@os_cislo, @cislo_pom, @fond, @svatek, @odprac, @odpoledni, @nocni, @absence, @prestavky, @pohotovost, @rozdil, @saldo, 
                    @prescas, @stravenky, @strav_castka, @stravne_sr, @stravne_ob, @stravne_so, @stravne_sn, 
                    @id_poz, @datum, @obdobi, @pl_sm_od, @pl_sm_do, @vyk_sm_od, @vyk_sm_do,
                    @zkr_vykazano, @zkr_rozdil, @zkr_nad_fond, @zkr_prescas ,@hc)", D4.DochazkaD4.ArchivujGenerovaneZaznamy, par);


        }

        /// <summary>
        /// Inserts in list order with a separate database call per item. An empty list does
        /// nothing. If an item fails, the rows inserted before it have already been sent.
        /// </summary>
        public static void Insert(List<Str_dch_den_suma> list)
        {
            foreach (var item in list)
            {
                Insert(item);
            }
        }

        /// <summary>
        /// BETWEEN includes both aOd and aDo. Unlike the other deletes, this one passes false as
        /// the second argument instead of the ArchivujGenerovaneZaznamy setting.
        /// </summary>
        public static void Delete(decimal os_cislo, short cislo_pom, DateTime aOd, DateTime aDo)
        {
            string sql = "delete from dch_den_suma where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @od and @do";
            ParametryPrikazu par = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("od",aOd),
                new VelmeZoDatum("do",aDo),
            };
            SqlPrikaz.ExecuteNonQuery(sql, false, par);
        }

        /// <summary>
        /// Removes every day row of one employee and relation that carries the given period date,
        /// whatever its datum.
        /// </summary>
        public static void Delete(decimal os_cislo, short cislo_pom, System.DateTime obdobi)
        {
            ParametryPrikazu par = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("obdobi", obdobi),
            };
            SqlPrikaz.ExecuteNonQuery("delete from dch_den_suma where os_cislo=@os_cislo and cislo_pom=@cislo_pom" +  
                " and obdobi=@obdobi", D4.DochazkaD4.ArchivujGenerovaneZaznamy, par);
        }

        /// <summary>
        /// Deletes by id_poz alone, so it affects no other employee filter. The value is bound as
        /// Int64.
        /// </summary>
        public static void Delete(long id_poz)
        {
            ParametryPrikazu par = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int64, id_poz),
            };
            SqlPrikaz.ExecuteNonQuery("delete from dch_den_suma where id_poz=@id_poz", D4.DochazkaD4.ArchivujGenerovaneZaznamy, par);
        }

        /// <summary>
        /// Loads all rows of the period and tests whether the count is above zero. Because both ids
        /// are non-null here, both filters apply.
        /// </summary>
        public static bool Exists(decimal os_cislo, short cislo_pom, System.DateTime obdobi)
        {
            return Retrieve(os_cislo, cislo_pom, obdobi).Count > 0;
        }

        /// <summary>
        /// Reads rows whose obdobi lies between obdobi and obdobi_do, inclusive. A null os_cislo or
        /// cislo_pom drops that condition from the SQL, giving all employees or all relations.
        /// </summary>
        public static List<Str_dch_den_suma> Retrieve(decimal? os_cislo, short? cislo_pom, System.DateTime obdobi, DateTime? obdobi_do = null)
        {
            // Without an end date, the range shrinks to the single period obdobi.
            if (obdobi_do == null) { obdobi_do = obdobi; }
                
            List<Str_dch_den_suma> list = new List<Str_dch_den_suma>();

            // The reader below uses column positions, so this select order must stay in step with
            // indexes 0 to 25.
            string sql = @"SELECT datum, fond, svatek, odprac, odpoledni, nocni, absence, pohotovost, rozdil, id_poz, saldo, prescas, os_cislo, cislo_pom, obdobi, prestavky, stravenky, stravne_sr, stravne_ob, stravne_so, stravne_sn, zkr_vykazano, zkr_rozdil, zkr_nad_fond, zkr_prescas, strav_castka " +
                        " FROM dch_den_suma  " +
                        " WHERE obdobi>=@datum AND obdobi <=@datum_do " + (os_cislo.HasValue ? " AND os_cislo=@os_cislo" : "") + (cislo_pom.HasValue ? " AND cislo_pom=@cislo_pom" : "") + " ORDER BY datum";

            // Parameters for null ids are still added even when the SQL has no matching
            // placeholder.
            ParametryPrikazu pPar = new ParametryPrikazu()
            {
                new VelmeZoDatum(obdobi),
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("datum_do", obdobi_do),
                
            };

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, pPar))
            {
                while (dr.Read())
                {
                    Str_dch_den_suma d = new Str_dch_den_suma();

                    // datum and obdobi are cast straight to DateTime, so these columns are
                    // expected to be non-null.
                    d.datum = (DateTime)GetNullOrData.GetDateTime(dr, 0);
                    d.fond = GetNullOrData.GetInt32(dr, 1, 0);
                    // Only a stored 1 yields true. Null reads as 0 and becomes false.
                    d.svatek = GetNullOrData.GetInt32(dr, 2, 0) == 1;
                    d.odprac = GetNullOrData.GetInt32(dr, 3, 0);
                    d.odpoledni = GetNullOrData.GetInt32(dr, 4, 0);
                    d.nocni = GetNullOrData.GetInt32(dr, 5, 0);
                    d.absence = GetNullOrData.GetInt32(dr, 6, 0);
                    d.pohotovost = GetNullOrData.GetInt32(dr, 7, 0);
                    d.rozdil = GetNullOrData.GetInt32(dr, 8, 0);
                    d.id_poz = GetNullOrData.GetInt32(dr, 9);
                    d.saldo = GetNullOrData.GetInt32(dr, 10, 0);
                    d.prescas = GetNullOrData.GetInt32(dr, 11, 0);
                    d.os_cislo = GetNullOrData.GetDecimal(dr, 12, 0);
                    d.cislo_pom = (short)GetNullOrData.GetInt16(dr, 13);
                    d.obdobi = (DateTime)GetNullOrData.GetDateTime(dr, 14);
                    d.prestavky = GetNullOrData.GetInt32(dr, 15, 0);
                    d.stravenky = GetNullOrData.GetInt32(dr, 16, 0);

                    // These reads pass no default value, unlike the fields above that fall back to
                    // 0.
                    d.stravne_sr = GetNullOrData.GetInt32(dr, 17);
                    d.stravne_ob = GetNullOrData.GetInt32(dr, 18);
                    d.stravne_so = GetNullOrData.GetInt32(dr, 19);
                    d.stravne_sn = GetNullOrData.GetInt32(dr, 20);

                    d.zkr_vykazano = GetNullOrData.GetInt32(dr, 21);
                    d.zkr_rozdil = GetNullOrData.GetInt32(dr, 22);
                    d.zkr_nad_fond = GetNullOrData.GetInt32(dr, 23);
                    d.zkr_prescas = GetNullOrData.GetInt32(dr, 24);

                    d.stravenkyCastka = GetNullOrData.GetDecimal(dr, 25);

                    list.Add(d);

                }
                // Closes the reader explicitly, and the using block also disposes it.
                dr.Close();
               
            }

            return list;
        }

        /// <summary>
        /// Reads one employee's days whose datum falls in interval1 or, when given, also in
        /// interval2. Fields not selected here, such as prestavky and the zkr values, keep their
        /// defaults.
        /// </summary>
        public static List<Str_dch_den_suma> Retrieve(decimal os_cislo, short cislo_pom,
            TimeInterval interval1, TimeInterval interval2)
        {
            List<Str_dch_den_suma> list = new List<Str_dch_den_suma>();

            // With no interval at all, an empty list is returned without querying.
            if (interval1 == null && interval2 == null)
            {
                return list;
            }

            // The OR branch is only added when interval2 exists, so the query never references
            // unbound @int2 parameters.
            string sql = @"SELECT datum, fond, svatek, odprac, odpoledni, nocni, absence, pohotovost, rozdil, id_poz, saldo, prescas, os_cislo, cislo_pom, obdobi, stravne_sr, stravne_ob, stravne_so, stravne_sn, stravenky, strav_castka " +
                        " FROM dch_den_suma  " +
                        " WHERE  os_cislo = @os_cislo AND cislo_pom=@cislo_pom AND (datum between @int1_od AND @int1_do "
                            + (interval2 != null ? " OR datum between @int2_od AND @int2_do" : "") + ") ORDER BY datum";

            ParametryPrikazu pPar = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cislo_pom),
                new VelmeZoDatum("int1_od", interval1.Start.Date),
                new VelmeZoDatum("int1_do", interval1.End.Date ),

            };

            // These parameters are added only under the same condition that added the OR clause to
            // the SQL.
            if (interval2 != null)
            {
                pPar.Add(new VelmeZoDatum("int2_od", interval2.Start.Date));
                pPar.Add(new VelmeZoDatum("int2_do", interval2.End.Date));
            }

            


            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, pPar))
            {
                while (dr.Read())
                {
                    Str_dch_den_suma d = new Str_dch_den_suma();

                    d.datum = (DateTime)GetNullOrData.GetDateTime(dr, 0);
                    d.fond = GetNullOrData.GetInt32(dr, 1, 0);
                    d.svatek = GetNullOrData.GetInt32(dr, 2, 0) == 1;
                    d.odprac = GetNullOrData.GetInt32(dr, 3, 0);
                    d.odpoledni = GetNullOrData.GetInt32(dr, 4, 0);
                    d.nocni = GetNullOrData.GetInt32(dr, 5, 0);
                    d.absence = GetNullOrData.GetInt32(dr, 6, 0);
                    d.pohotovost = GetNullOrData.GetInt32(dr, 7, 0);
                    d.rozdil = GetNullOrData.GetInt32(dr, 8, 0);
                    d.id_poz = GetNullOrData.GetInt32(dr, 9);
                    d.saldo = GetNullOrData.GetInt32(dr, 10, 0);
                    d.prescas = GetNullOrData.GetInt32(dr, 11, 0);
                    d.os_cislo = GetNullOrData.GetDecimal(dr, 12, 0);
                    d.cislo_pom = (short)GetNullOrData.GetInt16(dr, 13);
                    d.obdobi = (DateTime)GetNullOrData.GetDateTime(dr, 14);

                    // The indexes differ from the other Retrieve because this select has a
                    // different column order. Here the meal columns come at positions 15 to 18.
                    d.stravne_sr = GetNullOrData.GetInt32(dr, 15);
                    d.stravne_ob = GetNullOrData.GetInt32(dr, 16);
                    d.stravne_so = GetNullOrData.GetInt32(dr, 17);
                    d.stravne_sn = GetNullOrData.GetInt32(dr, 18);

                    d.stravenky = GetNullOrData.GetInt32(dr, 19, 0);
                    d.stravenkyCastka = GetNullOrData.GetDecimal(dr, 20);


                    list.Add(d);

                }
                dr.Close();
            }

            return list;
        }

        /// <summary>
        /// Adds up the rozdil column, not saldo, across all rows of one period. For example, rozdil
        /// values 30, -15 and 0 give 15, and a period with no rows gives 0.
        /// </summary>
        public static int GetSaldo(decimal os_cislo, short cislo_pom, System.DateTime obdobi)
        {
            return Retrieve(os_cislo, cislo_pom, obdobi).Sum(x => x.rozdil);
        }
    }
}
