/*
 * Reads the benefit leaves of one employment relationship for one month. Each benefitni_volno row
 * dated on the first day of that month gives one entry. The leave drawn in that month is summed
 * from dch_sumace, and the balance is derived from the stored values. Optionally, days or hours in
 * absence requests from the month to the end of the year are summed from workfl_absence, leaving
 * out one request. The static helpers list the codes held in a year and sum the time booked in
 * dch_sumace for any range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Personal
{
    /// <summary>
    /// Benefitní volna zaměstnance (volno navíc nad dovolenou): nárok a zůstatek za rok z tabulky benefitni_volno
    /// (řádek za mzdový kód a období), čerpání z docházkových součtů dch_sumace a žádosti z workfl_absence.
    /// </summary>
    public class BenefitniVolno
    {
        /// <summary>
        /// Jednotka "d" in the table, after trimming, means days; any other value, including null,
        /// is read as hours.
        /// </summary>
        public enum Jednotky
        {
            Den,
            Hodina
        }

        private readonly decimal _osCislo;
        private readonly short _cisloPom;
        private readonly DateTime _obdobi;
        /// <summary>
        /// Request id left out of both request sums.
        /// </summary>
        private readonly int? _idPozProVylouceni;

        public BenefitniVolno(decimal os_cislo, short cislo_pom) : this(os_cislo, cislo_pom, Globals.AktObdobi) { }

        public BenefitniVolno(decimal os_cislo, short cislo_pom, DateTime obdobi) : this(os_cislo, cislo_pom, obdobi, null) { }

        public BenefitniVolno(decimal os_cislo, short cislo_pom, DateTime obdobi, int? id_poz_pro_vylouceni)
        {
            _osCislo = os_cislo;
            _cisloPom = cislo_pom;
            // The period is cut to the first day of its month, and the query compares datum for
            // equality, so only rows dated that day are read.
            _obdobi = obdobi.PrvniDen();
            _idPozProVylouceni = id_poz_pro_vylouceni;
        }

        /// <summary>
        /// Stav každého benefitního volna zaměstnance k období; s vcetne_pozadavku i zažádané a schválené
        /// žádosti od období do konce roku.
        /// </summary>
        public List<StrBenefitniVolno> BenefitniVolnaInfo(bool vcetne_pozadavku)
        {
            var ret = new List<StrBenefitniVolno>();
            var param = new ParametryPrikazu();
            param.Add(new VelmeZo("os_cislo", DbType.Decimal, _osCislo));
            param.Add(new VelmeZo("cislo_pom", DbType.Int16, _cisloPom));
            param.Add(new VelmeZo("datum", DbType.DateTime, _obdobi));
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                "select kod, nazev, jednotka, kod_cerpani, kod_proplaceni, narok_zakl, narok_letos, zust_minul, cerpana, zustatek," +
                " prizn_naroku, prizn_proplaceni, prizn_prevodu, prizn_kontroly, datum from benefitni_volno" +
                " where os_cislo = @os_cislo and cislo_pom = @cislo_pom and datum = @datum order by kod", param))
            {
                while (dr.Read())
                {
                    // NarokAktualni, ZustatekMin and Cerpano become 0 when null, and Datum becomes
                    // the period; NarokZakladni and the other codes and flags may stay null.
                    var bv = new StrBenefitniVolno
                    {
                        OsCislo = _osCislo,
                        CisloPom = _cisloPom,
                        Kod = (short)GetNullOrData.GetInt16(dr, 0),
                        Nazev = GetNullOrData.GetString(dr, 1),
                        Jednotka = "d".Equals(GetNullOrData.GetString(dr, 2)?.Trim()) ? Jednotky.Den : Jednotky.Hodina,
                        KodCerpani = GetNullOrData.GetInt16(dr, 3),
                        KodProplaceni = GetNullOrData.GetInt16(dr, 4),
                        NarokZakladni = GetNullOrData.GetDecimal(dr, 5),
                        NarokAktualni = GetNullOrData.GetDecimal(dr, 6, 0),
                        ZustatekMin = GetNullOrData.GetDecimal(dr, 7, 0),
                        Cerpano = GetNullOrData.GetDecimal(dr, 8, 0),
                        PriznakNaroku = GetNullOrData.GetString(dr, 10),
                        PriznakProplaceni = GetNullOrData.GetString(dr, 11),
                        PriznakPrevodu = GetNullOrData.GetString(dr, 12),
                        PriznakKontroly = GetNullOrData.GetString(dr, 13),
                        Datum = GetNullOrData.GetDateTime(dr, 14, _obdobi),
                    };
                    ret.Add(bv);
                }
            }
            // Runs after the reader is closed, so the further queries are not issued while it is
            // still open.
            foreach (var bv in ret)
            {
                string jedn = bv.Jednotka == Jednotky.Den ? "d" : "h";
                // Drawing in the month is looked up under the drawing code when one is set, else
                // under the leave's own code, from the first to the last day of the period month,
                // in the leave's unit.
                bv.CerpanoAktOdbobi = GetDobaZadanaVSumaci(_osCislo, _cisloPom, bv.KodCerpani ?? bv.Kod, jedn, _obdobi, _obdobi.PosledniDen());
                // Example: 2 left from last year plus 5 this year minus 3 drawn gives 4.
                bv.Zustatek = bv.ZustatekMin + bv.NarokAktualni - bv.CerpanoCelkem;
                if (vcetne_pozadavku)
                {
                    bv.Pozadavky_Zazadano = _pozadavky(bv, "n");
                    bv.Pozadavky_Schvaleno = _pozadavky(bv, "o");
                }
                // A null balance counts as 0; with 4 left, 1 requested and 2 approved, 1 remains.
                // Without vcetne_pozadavku the two request sums are not filled here.
                bv.Pozadavky_Zustatek = (bv.Zustatek ?? 0) - bv.Pozadavky_Zazadano - bv.Pozadavky_Schvaleno;
            }
            return ret;
        }

        /// <summary>
        /// Sums the days or hours of requests in one state for the leave's own code. It counts each
        /// request whose start falls between the period start and the end of that year, so a
        /// request is counted whole by its start day.
        /// </summary>
        private decimal _pozadavky(StrBenefitniVolno bv, string sys_stav)
        {
            var param = new ParametryPrikazu();
            param.Add(new VelmeZo("os_cislo", DbType.Decimal, _osCislo));
            param.Add(new VelmeZo("cislo_pom", DbType.Int16, _cisloPom));
            param.Add(new VelmeZo("kod", DbType.Int32, (int)bv.Kod));
            param.Add(new VelmeZo("od", DbType.DateTime, _obdobi));
            param.Add(new VelmeZo("do", DbType.DateTime, new DateTime(_obdobi.Year, 12, 31)));
            param.Add(new VelmeZo("sys_stav", DbType.String, sys_stav));
            param.Add(new VelmeZo("id_poz", DbType.Int32, _idPozProVylouceni ?? -1));
            string sloupec = bv.Jednotka == Jednotky.Den ? "dny" : "hodiny";
            return _suma(SqlPrikaz.ExecuteScalar("select sum(" + sloupec + ") from workfl_absence" +
                " where os_cislo = @os_cislo and cislo_pom = @cislo_pom and mzd_kod = @kod and dat_od >= @od and dat_od <= @do" +
                " and sys_stav = @sys_stav and id_poz <> @id_poz", param));
        }

        private static decimal _suma(object o)
        {
            // SUM over no rows returns NULL, which becomes 0 here.
            return o == null || o == DBNull.Value ? 0 : Convert.ToDecimal(o);
        }

        /// <summary>
        /// Mzdové kódy benefitních volen evidovaných v roce období (pro zaměstnance, je-li zadán).
        /// </summary>
        public static List<short> ExistujiciBenefitniVolna(DateTime obdobi, decimal? os_cislo)
        {
            // Always covers the whole calendar year of obdobi, whatever its month; without
            // os_cislo the codes of all employees are listed, each once.
            var param = new ParametryPrikazu();
            param.Add(new VelmeZo("od", DbType.DateTime, new DateTime(obdobi.Year, 1, 1)));
            param.Add(new VelmeZo("do", DbType.DateTime, new DateTime(obdobi.Year, 12, 31)));
            string sql = "select distinct kod from benefitni_volno where datum >= @od and datum <= @do";
            if (os_cislo != null)
            {
                param.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo.Value));
                sql += " and os_cislo = @os_cislo";
            }
            var ret = new List<short>();
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, param))
                while (dr.Read())
                    ret.Add((short)GetNullOrData.GetInt16(dr, 0));
            return ret;
        }

        /// <summary>
        /// Doba zadaná v docházkových součtech (dch_sumace) pod mzdovým kódem za období od–do, ve dnech ("d")
        /// nebo v hodinách ("h"). Bez konce období platí do konce roku.
        /// </summary>
        public static decimal GetDobaZadanaVSumaci(decimal os_cislo, short? cislo_pom, short kod, string jednotka, DateTime od, DateTime? @do = null)
        {
            // od is moved to the first day of its month, and without @do the range runs to the end
            // of od's year; without cislo_pom all relationships are summed. Any jednotka other
            // than "d" sums hours.
            var param = new ParametryPrikazu();
            param.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            param.Add(new VelmeZo("kod", DbType.Int32, (int)kod));
            param.Add(new VelmeZo("od", DbType.DateTime, od.PrvniDen()));
            param.Add(new VelmeZo("do", DbType.DateTime, @do ?? new DateTime(od.Year, 12, 31)));
            string sql = "select sum(" + ("d".Equals(jednotka) ? "dny" : "hodiny") + ") from dch_sumace" +
                " where os_cislo = @os_cislo and kod = @kod and datum >= @od and datum <= @do";
            if (cislo_pom != null)
            {
                param.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom.Value));
                sql += " and cislo_pom = @cislo_pom";
            }
            return _suma(SqlPrikaz.ExecuteScalar(sql, param));
        }
    }
}
