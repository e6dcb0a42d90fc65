/*
 * Reads and writes one row of the dch_zpracovani table, keyed by os_cislo, cislo_pom and obdobi,
 * and holds its TimeSpan amounts, which the table stores as whole minutes. Callers set the
 * properties and call DbInsertOrUpdate to save, or call Retrieve to load. The two
 * timestamp-and-user column pairs are written separately by UpdateCasZprac and
 * UpdateCasRozdeleniPr, and overtime columns by UpdatePrescasy; each of these first inserts the
 * row from the current property values if it is missing. Several methods sum earlier months of the
 * same calendar year from the same table. The static OdpracovanoProDruhPomeru instead joins
 * monthly totals with daily records from dch_cisty_vykaz across a split date.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;
using Itenso.TimePeriod;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public class DchZpracovani
    {
        /// <summary>
        /// The three arguments form the key used in the WHERE clause of every instance query, and
        /// they cannot be changed afterwards. All other properties start at their defaults until
        /// they are set or loaded by Retrieve.
        /// </summary>
        public DchZpracovani(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            OsCislo = os_cislo;
            CisloPom = cislo_pom;
            Obdobi = obdobi;
        }

        /// <summary>
        /// Together with CisloPom and Obdobi this is the row key. Exists, DbUpdate and the update
        /// helpers all match on exactly these three values.
        /// </summary>
        public decimal OsCislo { get; private set; }
        public short CisloPom { get; private set; }
        public DateTime Obdobi { get; private set; }
        /// <summary>
        /// Every TimeSpan from here on is saved as whole minutes by DbInsert and DbUpdate.
        /// Fractions of a minute are cut off by the int cast, so 90.9 minutes is stored as 90.
        /// </summary>
        public TimeSpan PlnyFondPodleZakUvazku { get; set; }
        public TimeSpan FondPrac { get; set; }
        public TimeSpan FondSvat { get; set; }
        public TimeSpan Odpracovano { get; set; }
        public TimeSpan Absence { get; set; }
        public TimeSpan Rozdil { get; set; }
        public TimeSpan NadFondDoPlnohoZakonnehoFond { get; set; }
        /// <summary>
        /// Nullable so that a missing limit is saved as NULL in npr_limit. Retrieve, however,
        /// always sets it to a non-null TimeSpan when it reads a row.
        /// </summary>
        public TimeSpan? NeplacPrLimitRocni { get; set; }
        public TimeSpan NeplacPrAkt { get; set; }
        public TimeSpan PrPrevedeno { get; set; }
        public TimeSpan PrProplaceno { get; set; }
        public TimeSpan NarizenyPrescas { get; set; }
        public TimeSpan NarizenyPrescasPrevedeno { get; set; }
        public TimeSpan NarizenyPrescasProplaceno { get; set; }
        public TimeSpan NarizenyPrescasSumaRok { get; set; }
        public TimeSpan PrescasSumaRok { get; set; }
        public TimeSpan OdprSvatek { get; set; }
        public TimeSpan PriplSvatek { get; set; }
        /// <summary>
        /// Filled only by Retrieve from the 15-character timestamp strings. DbInsert and DbUpdate
        /// never write these two properties back.
        /// </summary>
        public DateTime? ZprDatumCas { get; set; }
        public DateTime? RprDatumCas { get; set; }


        public bool Exists()
        {
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum(Obdobi)
            };
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from dch_zpracovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@datum", 0, ref prp) > 0;
        }

        /// <summary>
        /// pol and pol2 are column names concatenated straight into the SQL, so callers pass fixed
        /// column names. If no row exists yet, DbInsert runs first. That inserts whatever amounts
        /// the properties hold at that moment, and then the timestamp and user are written onto
        /// that row.
        /// </summary>
        private void _aktualizaceCasu(string pol, string pol2)
        {
            if (!this.Exists()) { DbInsert(); };
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum(Obdobi),
                new VelmeZo("cas", DbType.String, AlriDor.Funkce.F_DateTime.DateTimeToString15(DateTime.Now)),
                new VelmeZo("user", DbType.String, Globals.User)
            };
            SqlPrikaz.ExecuteNonQuery("update dch_zpracovani set " + pol + "=@cas, " + pol2 + "=@user where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@datum", false, prp);
        }

        /// <summary>
        /// Writes only the overtime columns of an existing row, inserting the row from the current
        /// properties first if it is missing. The values are already in minutes; UpdatePrescasy is
        /// the caller that supplies them.
        /// </summary>
        private void _aktualizacePrescasu(int rozdil, int nadFond, int kProplac, int narizPrescas, int celkem, int delkaSumaRok, int delkaPrevedeno)
        {
            if (!this.Exists()) { DbInsert(); };
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum(Obdobi),
                new VelmeZo("nad_fond", DbType.Int32, nadFond),
                new VelmeZo("k_proplac", DbType.Int32, kProplac),
                new VelmeZo("nariz_prescas", DbType.Int32, narizPrescas),
                new VelmeZo("rozdil", DbType.Int32, rozdil),
                new VelmeZo("suma_rok", DbType.Int32, delkaSumaRok),
                new VelmeZo("prevedeno", DbType.Int32, delkaPrevedeno)
            };

            SqlPrikaz.ExecuteNonQuery("update dch_zpracovani set nad_plny_fond=@nad_fond, pr_proplaceno=@k_proplac, nariz_prescas=@nariz_prescas, rozdil=@rozdil, pr_suma_rok=@suma_rok, pr_prevedeno=@prevedeno where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@datum", false, prp);
        }

        /// <summary>
        /// Stamps the current time and Globals.User into the zpr_ column pair.
        /// </summary>
        public void UpdateCasZprac()
        {
            _aktualizaceCasu("zpr_datum_cas", "zpr_uzivatel");
        }

        /// <summary>
        /// Stamps the rpr_ column pair. RozdeleniPrescasuProvedeno later treats a filled
        /// rpr_datum_cas as the sign that this step was done.
        /// </summary>
        public void UpdateCasRozdeleniPr()
        {
            _aktualizaceCasu("rpr_datum_cas", "rpr_uzivatel");
        }

        /// <summary>
        /// Two separate queries: Exists first, then the insert or the update. The choice depends
        /// only on whether a row with the key is present.
        /// </summary>
        public void DbInsertOrUpdate()
        {
            if (Exists())
            {
                DbUpdate();
            }
            else
            {
                DbInsert();
            }
        }

        public void DbInsert()
        {
            // Each amount is converted to whole minutes, and any value above Int32.MaxValue
            // minutes is replaced by 0 instead of overflowing the cast.
            int pom1 = (int)(PlnyFondPodleZakUvazku.TotalMinutes <= Int32.MaxValue ? PlnyFondPodleZakUvazku.TotalMinutes : 0);
            int pom2 = (int)(FondPrac.TotalMinutes <= Int32.MaxValue ? FondPrac.TotalMinutes : 0);
            int pom3 = (int)(FondSvat.TotalMinutes <= Int32.MaxValue ? FondSvat.TotalMinutes : 0);
            int pom4 = (int)(Odpracovano.TotalMinutes <= Int32.MaxValue ? Odpracovano.TotalMinutes : 0);
            int pom5 = (int)(Absence.TotalMinutes <= Int32.MaxValue ? Absence.TotalMinutes : 0);
            int pom6 = (int)(Rozdil.TotalMinutes <= Int32.MaxValue ? Rozdil.TotalMinutes : 0);
            int pom7 = (int)(NadFondDoPlnohoZakonnehoFond.TotalMinutes <= Int32.MaxValue ? NadFondDoPlnohoZakonnehoFond.TotalMinutes : 0);
            // When NeplacPrLimitRocni is null, the lifted comparison below is false, so pom8 stays
            // null and npr_limit is inserted as NULL.
            int? pom8 = null;
            if (NeplacPrLimitRocni?.TotalMinutes <= Int32.MaxValue)
            {
                pom8 = (int)(NeplacPrLimitRocni?.TotalMinutes);
            }

            int pom9 = (int)(NeplacPrAkt.TotalMinutes <= Int32.MaxValue ? NeplacPrAkt.TotalMinutes : 0);
            int pom14 = (int)(OdprSvatek.TotalMinutes <= Int32.MaxValue ? OdprSvatek.TotalMinutes : 0);
            int pom15 = (int)(PriplSvatek.TotalMinutes <= Int32.MaxValue ? PriplSvatek.TotalMinutes : 0);
            int pom11 = (int)(PrPrevedeno.TotalMinutes <= Int32.MaxValue ? PrPrevedeno.TotalMinutes : 0);
            int pom12 = (int)(PrProplaceno.TotalMinutes <= Int32.MaxValue ? PrProplaceno.TotalMinutes : 0);
            int pom10 = (int)(NarizenyPrescas.TotalMinutes <= Int32.MaxValue ? NarizenyPrescas.TotalMinutes : 0);
            int pom13 = (int)(PrescasSumaRok.TotalMinutes <= Int32.MaxValue ? PrescasSumaRok.TotalMinutes : 0);
            int? pom20 = null;
            int? pom21 = null;
            int? pom22 = null;
            // The three extended ordered-overtime columns get values only when
            // DochazkaD4.NarizenePrescasyRozsirene is set; otherwise they are inserted as NULL.
            if (DochazkaD4.NarizenePrescasyRozsirene)
            {
                pom20 = (int)NarizenyPrescasPrevedeno.TotalMinutes <= Int32.MaxValue ? (int)NarizenyPrescasPrevedeno.TotalMinutes : 0;
                pom21 = (int)NarizenyPrescasProplaceno.TotalMinutes <= Int32.MaxValue ? (int)NarizenyPrescasProplaceno.TotalMinutes : 0;
                pom22 = (int)NarizenyPrescasSumaRok.TotalMinutes <= Int32.MaxValue ? (int)NarizenyPrescasSumaRok.TotalMinutes : 0;
            }
            // The key columns plus every amount column are written. The timestamp and user columns
            // are left out, so a fresh row has them empty until UpdateCasZprac or
            // UpdateCasRozdeleniPr runs.
            string sql = @"
                INSERT INTO dch_zpracovani (
                    os_cislo, cislo_pom, fond_plny, fond_prac, fond_svat, odpracovano, absence, rozdil, nad_plny_fond, npr_limit, 
                    npr_akt, pr_prevedeno, pr_proplaceno, pr_suma_rok, nariz_prescas, nar_pr_prev, nar_pr_prop, nar_pr_sumrok, odpr_svatek, pripl_svatek, obdobi
                )
                VALUES (
                    @os_cislo, @cislo_pom, @fond_plny, @fond_prac, @fond_svat, @odpracovano, @absence, @rozdil, @nad_plny_fond, @npr_limit,
                    @npr_akt, @pr_prevedeno, @pr_proplaceno, @pr_suma_rok, @nariz_prescas, @nar_pr_prev, @nar_pr_prop, @nar_pr_sumrok, @odpr_svatek, @pripl_svatek, @obdobi
                )";
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZo("fond_plny", DbType.Int32, pom1),
                new VelmeZo("fond_prac", DbType.Int32, pom2),
                new VelmeZo("fond_svat", DbType.Int32, pom3),
                new VelmeZo("odpracovano", DbType.Int32, pom4),
                new VelmeZo("absence", DbType.Int32, pom5),
                new VelmeZo("rozdil", DbType.Int32, pom6),
                new VelmeZo("nad_plny_fond", DbType.Int32, pom7),
                new VelmeZo("npr_limit", DbType.Int32, pom8),
                new VelmeZo("npr_akt", DbType.Int32, pom9),
                new VelmeZo("pr_proplaceno", DbType.Int32, pom12),
                new VelmeZo("pr_suma_rok", DbType.Int32, pom13),
                new VelmeZo("nariz_prescas", DbType.Int32, pom10),
                new VelmeZo("nar_pr_prev", DbType.Int32, pom20),
                new VelmeZo("nar_pr_prop", DbType.Int32, pom21),
                new VelmeZo("nar_pr_sumrok", DbType.Int32, pom22),
                new VelmeZo("odpr_svatek", DbType.Int32, pom14),
                new VelmeZo("pripl_svatek", DbType.Int32, pom15),
                new VelmeZo("pr_prevedeno", DbType.Int32, pom11),
                new VelmeZoDatum("obdobi", Obdobi)
            };

            SqlPrikaz.ExecuteNonQuery(sql, true, prp);
        }

        /// <summary>
        /// Returns minutes accumulated above fond_plny from 1 January up to one month before
        /// Obdobi. The range does not include Obdobi itself. For January there is no earlier month,
        /// and the result is 0.
        /// </summary>
        public int NadPlnyFondOdPocRoku()
        {
            int ret = 0;
            if (Obdobi.Month > 1) // neni leden
            {
                DateTime dObdobiPredchozi = Obdobi.AddMonths(-1);
                DateTime dPocRoku = new DateTime(dObdobiPredchozi.Year, 1, 1);
                // The difference is computed per month row in SQL, and the loop then adds only the
                // positive values.
                string sql = "select odpracovano + absence - fond_plny " +
                    " from dch_zpracovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi between @dat_od and @dat_do";
                ParametryPrikazu prp = new ParametryPrikazu()
                {
                    new VelmeZoOsCislo(OsCislo),
                    new VelmeZoCisloPom(CisloPom),
                    new VelmeZoDatum("dat_od", dPocRoku),
                    new VelmeZoDatum("dat_do", dObdobiPredchozi)
                };
                using (IDataReader rdrz = SqlPrikaz.ExecuteReader(sql, prp))
                {
                    while (rdrz.Read())
                    {
                        int data = GetNullOrData.GetInt32(rdrz, 0, 0);

                        // Months below the fund are skipped rather than netted. Monthly values of
                        // +120, -30 and +45 give 165, not 135.
                        if (data > 0) { ret = ret + data; };
                    }
                }
            };
            return ret;
        }

        /// <summary>
        /// Returns the sum of npr_akt for the earlier months of the same year, using the same date
        /// range as NadPlnyFondOdPocRoku. January returns 0.
        /// </summary>
        public int NeplacPROdPocRoku()
        {
            int ret = 0;
            if (Obdobi.Month > 1) // neni leden
            {
                DateTime dObdobiPredchozi = Obdobi.AddMonths(-1);
                DateTime dPocRoku = new DateTime(dObdobiPredchozi.Year, 1, 1);
                string sql = "select sum(npr_akt) " +
                    " from dch_zpracovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi between @dat_od and @dat_do";
                ParametryPrikazu prp = new ParametryPrikazu()
                {
                    new VelmeZoOsCislo(OsCislo),
                    new VelmeZoCisloPom(CisloPom),
                    new VelmeZoDatum("dat_od", dPocRoku),
                    new VelmeZoDatum("dat_do", dObdobiPredchozi)
                };
                using (IDataReader rdrz = SqlPrikaz.ExecuteReader(sql, prp))
                {
                    if (rdrz.Read())
                    {
                        // sum() yields one row even when nothing matches. Its value then comes
                        // from GetNullOrData.GetInt32, with 0 passed as the fallback.
                        ret = GetNullOrData.GetInt32(rdrz, 0, 0);
                    }
                };
            };
            return ret;
        }

        /// <summary>
        /// Same range and pattern as NeplacPROdPocRoku, but summing nariz_prescas.
        /// </summary>
        public int NarizenyPROdPocRoku()
        {
            int ret = 0;
            if (Obdobi.Month > 1) // neni leden
            {
                DateTime dObdobiPredchozi = Obdobi.AddMonths(-1);
                DateTime dPocRoku = new DateTime(dObdobiPredchozi.Year, 1, 1);
                string sql = "select sum(nariz_prescas) " +
                    " from dch_zpracovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi between @dat_od and @dat_do";
                ParametryPrikazu prp = new ParametryPrikazu()
                {
                    new VelmeZoOsCislo(OsCislo),
                    new VelmeZoCisloPom(CisloPom),
                    new VelmeZoDatum("dat_od", dPocRoku),
                    new VelmeZoDatum("dat_do", dObdobiPredchozi)
                };
                using (IDataReader rdrz = SqlPrikaz.ExecuteReader(sql, prp))
                {
                    if (rdrz.Read())
                    {
                        ret = GetNullOrData.GetInt32(rdrz, 0, 0);
                    }
                };
            };
            return ret;
        }



        /// <summary>
        /// Loads a subset of columns for the key. fond_prac, fond_svat and the pr_ and nariz_
        /// columns are not read, so those properties keep whatever values they already had.
        /// </summary>
        public void Retrieve()
        {
            string sql = "select odpracovano, absence, rozdil, nad_plny_fond, npr_limit, npr_akt, odpr_svatek, pripl_svatek, zpr_datum_cas, rpr_datum_cas, fond_plny " +
                " from dch_zpracovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@datum";
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum(Obdobi)
            };

            // These are cleared before the query, so they end up null both when no row exists and
            // when the stored timestamp is empty.
            ZprDatumCas = null;
            RprDatumCas = null;
            using (IDataReader rdrz = SqlPrikaz.ExecuteReader(sql, prp))
            {
                // With no matching row, the amount properties are left untouched rather than reset
                // to zero.
                if (rdrz.Read())
                {
                    Odpracovano = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 0, 0));
                    Absence = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 1, 0));
                    Rozdil = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 2, 0));
                    NadFondDoPlnohoZakonnehoFond = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 3, 0));
                    NeplacPrLimitRocni = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 4, 0));
                    NeplacPrAkt = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 5, 0));

                    OdprSvatek = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 6, 0));
                    PriplSvatek = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 7, 0));

                    DateTime mDatumCas = GetNullOrData.GetDateTimeFromString15(rdrz, 8, new DateTime());
                    // A default DateTime from the parser is taken to mean no timestamp was
                    // recorded.
                    if (mDatumCas != new DateTime())
                    {
                        ZprDatumCas = mDatumCas;
                    }

                    mDatumCas = GetNullOrData.GetDateTimeFromString15(rdrz, 9, new DateTime());
                    if (mDatumCas != new DateTime())
                    {
                        RprDatumCas = mDatumCas;
                    }

                    this.PlnyFondPodleZakUvazku = TimeSpan.FromMinutes(GetNullOrData.GetInt32(rdrz, 10, 0));
                }
            }
        }

        /// <summary>
        /// Returns the rpr_datum_cas timestamp and, through the ref argument, the trimmed
        /// rpr_uzivatel. The user is cleared first, so it is empty when no row exists. The result
        /// is null when there is no row or no timestamp.
        /// </summary>
        public DateTime? RozdeleniPrescasuDatumCas(ref string user)
        {
            DateTime? ret = null;
            user = String.Empty;
            string sql = "select rpr_datum_cas, rpr_uzivatel " +
                " from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi=@obdobi ";

            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("obdobi", Obdobi)
            };

            using (IDataReader rdrz = SqlPrikaz.ExecuteReader(sql, prp))
            {
                if (rdrz.Read())
                {
                    DateTime mDatumCas = GetNullOrData.GetDateTimeFromString15(rdrz, 0, new DateTime());
                    if (mDatumCas != new DateTime())
                    {
                        ret = mDatumCas;
                    }
                    user = GetNullOrData.GetString(rdrz, 1, String.Empty).Trim();
                }
            }

            return ret;
        }

        /// <summary>
        /// True only when a parsed rpr_datum_cas timestamp exists; the user name is fetched but
        /// ignored.
        /// </summary>
        public bool RozdeleniPrescasuProvedeno()
        {

            string user = String.Empty;
            DateTime? datumZRpr = this.RozdeleniPrescasuDatumCas(ref user);

            return (datumZRpr != null);
        }

        /// <summary>
        /// Sums worked minutes for os_cislo across all of its cislo_pom values in the range,
        /// optionally restricted to the given druh_pom values. An empty array means no restriction.
        /// The range is split at the date from ViceIco. rozsah1 is covered by monthly odpracovano
        /// totals, and rozsah2 by daily dch_cisty_vykaz rows.
        /// </summary>
        public static TimeSpan OdpracovanoProDruhPomeru(decimal os_cislo, DateTime datum_od, DateTime datum_do, string[] druhy_pom)
        {
            DateTime datumZacPV = ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo, 1);

            (TimeRange rozsah1, TimeRange rozsah2) = AlriDor.Funkce.F_DateTime.SplitMonthsIntervals(new TimeRange(datum_od, datum_do), datumZacPV);


            string sql = string.Empty;
            string sqlpom = string.Empty;
            string sqlupraceni = string.Empty;
            string sqlvykaz = string.Empty;

            ParametryPrikazu prp = new ParametryPrikazu();
            prp.Add(new VelmeZoOsCislo(os_cislo));

            // The whole array is bound as a single parameter and used in IN(@druh_pom) below, so
            // the filter is added only when the array has entries.
            if (druhy_pom.Length > 0)
            {
                prp.Add(new VelmeZoString("druh_pom", druhy_pom));
            }


            if (rozsah1 != null)
            {
                // The monthly part joins pom_zal on P.datum = Z.obdobi, taking the pom_zal row for
                // the same period. It keeps only records whose employment overlaps rozsah1, where
                // an open end date counts as still running.
                sqlpom = @"
                        select coalesce(sum(odpracovano), 0) 
                        from dch_zpracovani Z, pom_zal P
                        where Z.os_cislo= @os_cislo                        
                        and Z.os_cislo = P.os_cislo
                        and Z.cislo_pom = P.cislo_pom";
                if (druhy_pom.Length > 0)
                {
                    sqlpom = sqlpom + @"
                        and P.druh_pom IN(@druh_pom)";
                }
                sqlpom = sqlpom + @"
                        and P.datum = Z.obdobi
                        and P.datum_nastupu<=@obdobi_do1
                        and (P.datum_ukonc>=@obdobi_od1 or P.datum_ukonc is null)
                        and Z.obdobi between @obdobi_od1 and @obdobi_do1";

                // Monthly rows cover whole months. If rozsah1 starts mid-month, the daily work
                // from the first of that month up to the day before the start is summed here so it
                // can be subtracted. This part relies on @odprac_kody, which is bound only in the
                // rozsah2 branch.
                if (rozsah1.Start != rozsah1.Start.PrvniDen())
                {
                    sqlupraceni = @"
                        select coalesce(sum(doba), 0)
                        from dch_cisty_vykaz Z, prac_pom P
                        where Z.os_cislo= @os_cislo                        
                        and Z.os_cislo = P.os_cislo
                        and Z.cislo_pom = P.cislo_pom 
                        and Z.kod in(@odprac_kody)";
                    if (druhy_pom.Length > 0)
                    {
                        sqlupraceni = sqlupraceni + @"
                    and P.druh_pom IN(@druh_pom)";
                    }

                    sqlupraceni = sqlupraceni + @"
                        and P.datum_nastupu<=@obdobi_do1
                        and (P.datum_ukonc>=@obdobi_od1 or P.datum_ukonc is null)
                        and Z.datum between @obdobi_od11 and @obdobi_do11";

                    prp.Add(new VelmeZoDatum("obdobi_od11", rozsah1.Start.PrvniDen()));
                    prp.Add(new VelmeZoDatum("obdobi_do11", rozsah1.Start.AddDays(-1)));
                }

                prp.Add(new VelmeZoDatum("obdobi_od1", rozsah1.Start));
                prp.Add(new VelmeZoDatum("obdobi_do1", rozsah1.End));
            }

            // The daily part sums doba from dch_cisty_vykaz for the working codes only, over
            // rozsah2, for employment overlapping rozsah2.
            if (rozsah2 != null)
            {
                sqlvykaz = @"
                        select coalesce(sum(doba), 0)
                        from dch_cisty_vykaz Z, prac_pom P
                        where Z.os_cislo= @os_cislo                        
                        and Z.os_cislo = P.os_cislo
                        and Z.cislo_pom = P.cislo_pom 
                        and Z.kod in(@odprac_kody)";
                if (druhy_pom.Length > 0)
                {
                    sqlvykaz = sqlvykaz + @"
                    and P.druh_pom IN(@druh_pom)";
                }

                sqlvykaz = sqlvykaz + @"
                        and P.datum_nastupu<=@obdobi_do2
                        and (P.datum_ukonc>=@obdobi_od2 or P.datum_ukonc is null)
                        and Z.datum between @obdobi_od2 and @obdobi_do2";

                // Working codes come from a '|'-separated setting and each entry must be numeric,
                // or Convert.ToInt32 throws. An empty setting is replaced by a single -1 so the IN
                // list is never empty.
                var mDchKody = Globals.DchKody.KodyPrac.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => Convert.ToInt32(aa)).ToList();
                if (mDchKody.Count == 0) { mDchKody.Add(-1); }
                prp.Add(new VelmeZoString("odprac_kody", mDchKody));
                prp.Add(new VelmeZoDatum("obdobi_od2", rozsah2.Start));
                prp.Add(new VelmeZoDatum("obdobi_do2", rozsah2.End));
            }

            // With both parts, the three subqueries are combined into one scalar. For example,
            // monthly 9600 minus correction 480 plus daily 1200 gives 10320 minutes. With only one
            // part, that query is used alone. With neither, no query runs.
            if ((!string.IsNullOrEmpty(sqlpom)) && (!string.IsNullOrEmpty(sqlvykaz)))
            {
                sql = "select ((" + sqlpom + ") " + (string.IsNullOrEmpty(sqlupraceni) ? "" : " - (" + sqlupraceni + ")") + " + (" + sqlvykaz + "))";
            }
            else if (!string.IsNullOrEmpty(sqlpom))
            {
                sql = sqlpom;
            }
            else if (!string.IsNullOrEmpty(sqlvykaz))
            {
                sql = sqlvykaz;
            }

            // Stays 0 when no query was built. ExecuteScalar is also given 0 as its fallback, and
            // a zero result becomes TimeSpan.Zero.
            int? ret = 0;

            if (sql != string.Empty)
            {
                ret = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref prp);
            }

            if (ret != 0)
            {
                return TimeSpan.FromMinutes((int)ret);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Runs from the first day of Obdobi's year to the last day of Obdobi's month, counting
        /// only druh_pom values "4" and "6".
        /// </summary>
        public static TimeSpan OdpracovanoDPPKObdobi(decimal os_cislo, DateTime obdobi)
        {

            return OdpracovanoProDruhPomeru(os_cislo, obdobi.PrvniDenRoku(), obdobi.PosledniDen(), new string[] { "4", "6" });
        }


        /// <summary>
        /// Like OdpracovanoDPPKObdobi but with a caller-chosen start, counting only druh_pom values
        /// "5" and "7".
        /// </summary>
        public static TimeSpan OdpracovanoDPCKObdobi(decimal os_cislo, DateTime start, DateTime obdobi)
        {


            return OdpracovanoProDruhPomeru(os_cislo, start, obdobi.PosledniDen(), new string[] { "5", "7" });
        }


        /// <summary>
        /// Uses the same minute conversion and Int32.MaxValue guard as DbInsert, and writes every
        /// amount column of the existing row. The zpr_ and rpr_ timestamp and user columns are not
        /// in the SET list, so values stamped earlier survive an update. Nothing happens if no row
        /// matches the key.
        /// </summary>
        public void DbUpdate()
        {
            int pom1 = (int)(PlnyFondPodleZakUvazku.TotalMinutes <= Int32.MaxValue ? PlnyFondPodleZakUvazku.TotalMinutes : 0);
            int pom2 = (int)(FondPrac.TotalMinutes <= Int32.MaxValue ? FondPrac.TotalMinutes : 0);
            int pom3 = (int)(FondSvat.TotalMinutes <= Int32.MaxValue ? FondSvat.TotalMinutes : 0);
            int pom4 = (int)(Odpracovano.TotalMinutes <= Int32.MaxValue ? Odpracovano.TotalMinutes : 0);
            int pom5 = (int)(Absence.TotalMinutes <= Int32.MaxValue ? Absence.TotalMinutes : 0);
            int pom6 = (int)(Rozdil.TotalMinutes <= Int32.MaxValue ? Rozdil.TotalMinutes : 0);
            int pom7 = (int)(NadFondDoPlnohoZakonnehoFond.TotalMinutes <= Int32.MaxValue ? NadFondDoPlnohoZakonnehoFond.TotalMinutes : 0);
            // A null NeplacPrLimitRocni leaves pom8 null, and npr_limit is then overwritten with
            // NULL.
            int? pom8 = null;
            if (NeplacPrLimitRocni?.TotalMinutes <= Int32.MaxValue)
            {
                pom8 = (int)(NeplacPrLimitRocni?.TotalMinutes);
            }
            int pom9 = (int)(NeplacPrAkt.TotalMinutes <= Int32.MaxValue ? NeplacPrAkt.TotalMinutes : 0);
            int pom14 = (int)(OdprSvatek.TotalMinutes <= Int32.MaxValue ? OdprSvatek.TotalMinutes : 0);
            int pom15 = (int)(PriplSvatek.TotalMinutes <= Int32.MaxValue ? PriplSvatek.TotalMinutes : 0);
            int pom11 = (int)(PrPrevedeno.TotalMinutes <= Int32.MaxValue ? PrPrevedeno.TotalMinutes : 0);
            int pom12 = (int)(PrProplaceno.TotalMinutes <= Int32.MaxValue ? PrProplaceno.TotalMinutes : 0);
            int pom10 = (int)(NarizenyPrescas.TotalMinutes <= Int32.MaxValue ? NarizenyPrescas.TotalMinutes : 0);
            int pom13 = (int)(PrescasSumaRok.TotalMinutes <= Int32.MaxValue ? PrescasSumaRok.TotalMinutes : 0);
            int? pom20 = null;
            int? pom21 = null;
            int? pom22 = null;
            // Without the setting, these three columns are overwritten with NULL.
            if (DochazkaD4.NarizenePrescasyRozsirene)
            {
                pom20 = (int)NarizenyPrescasPrevedeno.TotalMinutes <= Int32.MaxValue ? (int)NarizenyPrescasPrevedeno.TotalMinutes : 0;
                pom21 = (int)NarizenyPrescasProplaceno.TotalMinutes <= Int32.MaxValue ? (int)NarizenyPrescasProplaceno.TotalMinutes : 0;
                pom22 = (int)NarizenyPrescasSumaRok.TotalMinutes <= Int32.MaxValue ? (int)NarizenyPrescasSumaRok.TotalMinutes : 0;
            }

            // The WHERE clause uses @datum, the default name given by VelmeZoDatum(Obdobi) in the
            // list below.
            string sql = @"
                UPDATE dch_zpracovani
                SET fond_plny = @fond_plny,
                    fond_prac = @fond_prac,
                    fond_svat = @fond_svat,
                    odpracovano = @odpracovano,
                    absence = @absence,
                    rozdil = @rozdil,
                    odpr_svatek = @odpr_svatek,
                    pripl_svatek = @pripl_svatek,
                    nad_plny_fond = @nad_plny_fond,
                    npr_limit = @npr_limit,
                    npr_akt = @npr_akt,
                    pr_prevedeno = @pr_prevedeno,
                    pr_proplaceno = @pr_proplaceno,
                    pr_suma_rok = @pr_suma_rok,
                    nariz_prescas = @nariz_prescas,
                    nar_pr_prev = @nar_pr_prev,
                    nar_pr_prop = @nar_pr_prop,
                    nar_pr_sumrok = @nar_pr_sumrok
                WHERE os_cislo = @os_cislo
                    AND cislo_pom = @cislo_pom
                    AND obdobi = @datum";
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZo("fond_plny", DbType.Int32, pom1),
                new VelmeZo("fond_prac", DbType.Int32, pom2),
                new VelmeZo("fond_svat", DbType.Int32, pom3),
                new VelmeZo("odpracovano", DbType.Int32, pom4),
                new VelmeZo("absence", DbType.Int32, pom5),
                new VelmeZo("rozdil", DbType.Int32, pom6),
                new VelmeZo("odpr_svatek", DbType.Int32, pom14),
                new VelmeZo("pripl_svatek", DbType.Int32, pom15),
                new VelmeZo("nad_plny_fond", DbType.Int32, pom7),
                new VelmeZo("npr_limit", DbType.Int32, pom8),
                new VelmeZo("npr_akt", DbType.Int32, pom9),
                new VelmeZo("pr_prevedeno", DbType.Int32, pom11),
                new VelmeZo("pr_proplaceno", DbType.Int32, pom12),
                new VelmeZo("pr_suma_rok", DbType.Int32, pom13),
                new VelmeZo("nariz_prescas", DbType.Int32, pom10),
                new VelmeZo("nar_pr_prev", DbType.Int32, pom20),
                new VelmeZo("nar_pr_prop", DbType.Int32, pom21),
                new VelmeZo("nar_pr_sumrok", DbType.Int32, pom22),
                new VelmeZoDatum(Obdobi)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, prp);
        }


        /// <summary>
        /// Takes the yearly limit in hours and returns what remains of it in minutes, at the start
        /// of Obdobi's month. For January, or when the limit is null, it simply returns the limit
        /// times 60 (null stays null).
        /// </summary>
        internal int? LimitNeplacPrescasuKPocatkuObdobi(int? prescasyLimitNeplacenych)
        {
            if (Obdobi.Month == 1 || prescasyLimitNeplacenych == null)
            {
                return prescasyLimitNeplacenych * 60; // vrati v minutach
            }

            // Earlier months of the same year are summed from npr_akt, as in NeplacPROdPocRoku.
            DateTime dObdobiPredchozi = Obdobi.AddMonths(-1);
            DateTime dPocRoku = new DateTime(dObdobiPredchozi.Year, 1, 1);
            string sql = "select sum(npr_akt) " +
                " from dch_zpracovani where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi between @dat_od and @dat_do";
            ParametryPrikazu prp = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("dat_od", dPocRoku),
                new VelmeZoDatum("dat_do", dObdobiPredchozi)
            };

            int ret = 0;
            using (IDataReader rdrz = SqlPrikaz.ExecuteReader(sql, prp))
            {
                if (rdrz.Read())
                {
                    ret = GetNullOrData.GetInt32(rdrz, 0, 0);
                }
            };

            // For example, a limit of 150 hours is 9000 minutes; after 1200 minutes used earlier
            // in the year, 7800 remains. The result goes negative if more than the limit was used.
            return (prescasyLimitNeplacenych * 60) - ret;
        }

        /// <summary>
        /// A null argument writes nothing. Null nullable fields are passed as 0. DelkaRozdil feeds
        /// rozdil, DelkaPresUvazek feeds nad_plny_fond, DelkaKProplaceni feeds pr_proplaceno,
        /// DelkaNarizeny feeds nariz_prescas, DelkaSumaZaRok feeds pr_suma_rok and DelkaPrevedeno
        /// feeds pr_prevedeno.
        /// </summary>
        internal void UpdatePrescasy(PrtlPrescasySumaD4Res prescasy)
        {
            if (prescasy != null)
            {
                this._aktualizacePrescasu(prescasy.DelkaRozdil ?? 0, prescasy.DelkaPresUvazek ?? 0, prescasy.DelkaKProplaceni, prescasy.DelkaNarizeny, prescasy.Delka, prescasy.DelkaSumaZaRok ?? 0, prescasy.DelkaPrevedeno);
            }
        }
    }
}
