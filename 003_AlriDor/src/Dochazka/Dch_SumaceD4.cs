/*
 * Holds one summed attendance row for an employee, employment number and period, fills it from an
 * attendance object and stores it in the dch_sumace table. Doplnit copies identity, period and
 * workplace from the attendance object and can derive Hodiny from Doba. CastkaZaokrouhleni rounds
 * Castka using the rounding mode of the pay item. DbInsert rounds and limits days and hours before
 * inserting, and DbDelete removes the rows of one employee, employment number and period. The
 * insert writes MzdKod to the kod column and Obdobi to datum, so the period key of a stored row is
 * Obdobi.
 */
using AlriDor.Data;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Pozadavky;
using System;
using System.Linq;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// musim zde zaokrouhlit hodnoty, pokud je to mzdova polozka
    /// </summary>
    [Serializable]
    public class Dch_SumaceD4
    {
        public int? MzdKod { get; set; }
        public int? DchKod { get; set; }
        public decimal OsCislo { get; set; }
        public short CisloPom { get; set; }
        public decimal? Hodiny { get; set; }
        public decimal? Dny { get; set; }
        public decimal? Castka { get; set; }

        public string PracStr { get; set; }
        public DateTime? DatOd { get; set; }
        public DateTime? DatDo { get; set; }
        public DateTime Obdobi { get; set; }
        public TimeSpan Doba { get; set; }

        public DchCistyVykazTyp Typ { get; set; }
        public string Smena { get; set; }
        /// <summary>
        /// The object passed in is changed: _zaokrouhliHodnoty rewrites its Dny and Hodiny before
        /// the parameters are built, so the caller keeps the rounded or zeroed values after the
        /// insert.
        /// </summary>
        internal static void DbInsert(Dch_SumaceD4 d)
        {
            try
            {
                _zaokrouhliHodnoty(ref d);

                string cmdInsert = "insert into dch_sumace (os_cislo, cislo_pom, prac_str, kod, castka, dat_od, dat_do, dny, hodiny, smena, datum) " +
                    "values (@os_cislo, @cislo_pom, @prac_str, @kod, @castka, @dat_od, @dat_do, @dny, @hodiny, @smena, @datum)";
                var parametry = new ParametryPrikazu
                {
                    new VelmeZoOsCislo(d.OsCislo),
                    new VelmeZoCisloPom(d.CisloPom),
                    new VelmeZoPracStr(d.PracStr),
                    new VelmeZoKod(d.MzdKod),
                    new VelmeZoCastka(d?.Castka),
                    new VelmeZoDatum("dat_od", d?.DatOd),
                    new VelmeZoDatum("dat_do",d?.DatDo),
                    new VelmeZoDny(d?.Dny),
                    new VelmeZoHodiny(d?.Hodiny),
                    new VelmeZo("smena", System.Data.DbType.String, d?.Smena),
                    new VelmeZoDatum(d.Obdobi)
                };
                SqlPrikaz.ExecuteNonQuery(cmdInsert, false, parametry);
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// The match on datum is exact, so obdobi must equal the Obdobi value that DbInsert wrote
        /// for the rows to be removed.
        /// </summary>
        internal static void DbDelete(decimal osCislo, short cisloPom, DateTime obdobi)
        {
            string cmdDelete = "delete from dch_sumace where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";
            var parametry = new ParametryPrikazu
            {
                new VelmeZoOsCislo(osCislo),
                new VelmeZoCisloPom(cisloPom),
                new VelmeZoDatum(obdobi)
            };
            SqlPrikaz.ExecuteNonQuery(cmdDelete, false, parametry);
        }

        /// <summary>
        /// PracStr is taken from the employment only when empty, so a workplace set earlier is
        /// kept. Hodiny is recomputed when it is null or propocti_hodiny is true, but only if Doba
        /// is non-zero. For example, Doba of 7 h 30 min gives TotalHours 7.5 and Hodiny 7.50. Dny
        /// is rounded only inside that same branch.
        /// </summary>
        public void Doplnit(IDochazkaD4 doch, bool propocti_hodiny)
        {
            this.Obdobi = doch.DatOd.PrvniDen();
            this.OsCislo = doch.OsCislo;
            this.CisloPom = doch.CisloPom;
            if (string.IsNullOrEmpty(this.PracStr))
                this.PracStr = doch.Zamestnanec.PracPom.Prac_str;
            if (this.Hodiny == null || propocti_hodiny)
                if (this.Doba != TimeSpan.Zero)
                {
                    this.Hodiny = Math.Round((decimal)this.Doba.TotalHours, 2);
                    if (this.Dny != null)
                        this.Dny = Math.Round(this.Dny.Value, 2);
                }
        }
        /// <summary>
        /// Dny is rounded to one decimal and Hodiny to two, and a value over the limit is set to 0,
        /// not cut down to the limit. For example, Dny 99.96 rounds to 100.0, which is above 99 and
        /// becomes 0, while Hodiny 999.004 rounds to 999.00 and is kept. Negative values are not
        /// checked.
        /// </summary>
        private static void _zaokrouhliHodnoty(ref Dch_SumaceD4 d)
        {
            int DNY_MAX = 99;
            int HODIN_MAX = 999;
            if (d.Dny != null)
            {
                d.Dny = Math.Round(d.Dny.Value, 1);
                if (d.Dny > DNY_MAX)
                    d.Dny = 0;
            }
            if (d.Hodiny != null)
            {
                d.Hodiny = Math.Round(d.Hodiny.Value, 2);
                if (d.Hodiny > HODIN_MAX)
                    d.Hodiny = 0;
            }
        }

        /// <summary>
        /// x zaokrouhli castku podle hodnoty Zaokrouhleni v ciselniku CisMzdPol, pokud je mzd.kod > 0 (pro zaokrouhleni)
        /// </summary>
        internal void CastkaZaokrouhleni()
        {
            // Castka stays unchanged when MzdKod or Castka is null, or when the pay item returns
            // an empty string or a letter other than D, N or M.
            if (this.MzdKod != null)
            {
                if (this.Castka != null)
                {
                    //vrací D pro dolů, N pro nahoru, M pro matematicky
                    var co_zaokrouhlit = AlriDor.Ciselniky.CisMzdPol.GetZaokrouhleni((short)this.MzdKod.Value);
                    if (!string.IsNullOrEmpty(co_zaokrouhlit))
                    {
                        if (co_zaokrouhlit == "D")
                            this.Castka = TCastka.Dolu(this.Castka.Value);
                        else if (co_zaokrouhlit == "N")
                            this.Castka = TCastka.Nahoru(this.Castka.Value);
                        else if (co_zaokrouhlit == "M")
                            this.Castka = TCastka.Round(this.Castka.Value);
                    }
                }
            }
        }
    }
}
