/*
 * Collects an employee's overtime totals for a period in minutes, each with an h:mm string made by
 * Funkce.Cas_na_min.GetCas. SaldoKDatuD4 derives a balance up to a date, which decides whether
 * overtime can be transferred. Its constructor reads a D4.IDochazkaD4 and an already filled
 * PrtlPrescasySumaD4Res, sets the balance date, sums daily differences minus ordered overtime, and
 * reports transfer availability. The Subtract extension methods take a quantity from a list of
 * records in list order, shortening items in place until it is used up, and return the leftover
 * through zbytek. Most of them also drop items that reach zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;

namespace AlriDor.Dochazka
{
    [Serializable()]
    public class PrtlPrescasySumaD4Res
    {
        /// <summary>
        /// delka prescasove smeny [min] zaevidovana v  kalednri v obdobi
        /// </summary>
        public int Delka { get; set; }
        /// <summary>
        /// delka prescasove smeny [min] ve formatu h,mm zaevidovana v  kalednri v obdobi
        /// </summary>
        public string Cas { get { return Funkce.Cas_na_min.GetCas(Delka); } }
        /// <summary>
        /// delka Prescasove smeny [min], ktera je odectena od limitu prescasu za zazmamenc
        /// </summary>
        public int DelkaSOdectemLimitu { get; set; }
        /// <summary>
        /// delka Prescasove smeny ve formatu h:mm, ktera je odectena od limitu prescasu za zazmamenc
        /// </summary>
        public string CasSOdectemLimitu { get { return Funkce.Cas_na_min.GetCas(DelkaSOdectemLimitu); } }
        /// <summary>
        /// delka prescasove smeny, ktere se zamestnanec rozhodl proplatit [min]
        /// </summary>
        public int DelkaKProplaceni { get; set; }
        /// <summary>
        /// delka prescasove smeny, ktere se zamestnanec rozhodl proplatit [min] ve formatu h:mm
        /// </summary>
        public string CasKProplaceni { get { return Funkce.Cas_na_min.GetCas(DelkaKProplaceni); } }
        /// <summary>
        /// delka prescasove smeny, ktere je výplatní zpráva převedena dle zaškrtnutí uživatelem
        /// </summary>
        public int DelkaPrevedeno { get; set; }
        /// <summary>
        /// delka prescasove smeny [min] ve formatu h:mm
        /// </summary>
        public string CasPrevedeno { get { return Funkce.Cas_na_min.GetCas(DelkaPrevedeno); } }
        /// <summary>
        /// delka prescasove smeny [min], ktere nebyla vybrána k proplacení
        /// </summary>
        public int DelkaZbyva { get { return DelkaSOdectemLimitu - this.DelkaKProplaceni; } }
        /// <summary>
        /// delka prescasove smeny  ve formatu h:mm,   ktere nebyla vybrána k proplacení
        /// </summary>
        public string CasZbyva { get { return Funkce.Cas_na_min.GetCas(DelkaZbyva); } }
        /// <summary>
        /// delka narizeneho prescasu [min]
        /// </summary>
        public int DelkaNarizeny { get; set; }
        /// <summary>
        /// delka narizeneho prescasu [h:mm]
        /// </summary>
        public string CasNarizeny { get { return Funkce.Cas_na_min.GetCas(DelkaNarizeny); } }
        /// <summary>
        /// celkový nařízený přesčas
        /// </summary>
        public int NarizenyCelkem { get; set; }
        /// <summary>
        /// nařízený, se kterým se zachází standardně - odečítá se od limitu přesčasů
        /// </summary>
        public int NarizenySOdectemLimitu { get; set; }
        /// <summary>
        /// doba ve formátu h:mm
        /// </summary>
        public string NarizenySOdectemLimituCas { get { return Funkce.Cas_na_min.GetCas(NarizenySOdectemLimitu); } }
        /// <summary>
        /// doba ve formátu h:mm
        /// </summary>
        public string NarizenyCelkemCas { get { return Funkce.Cas_na_min.GetCas(NarizenyCelkem); } }
        public int NarizenyPrevedeno { get; set; }
        /// <summary>
        /// doba ve formátu h:mm
        /// </summary>
        public string NarizenyPrevedenoCas { get { return Funkce.Cas_na_min.GetCas(NarizenyPrevedeno); } }
        public int NarizenyKProplaceni { get; set; }
        public string NarizenyKProplaceniCas { get { return Funkce.Cas_na_min.GetCas(NarizenyKProplaceni); } }
        /// <summary>
        /// Returns the whole ordered total, independent of NarizenyKProplaceni and
        /// NarizenyPrevedeno.
        /// </summary>
        public int NarizenyZbyva { get { return NarizenyCelkem; } }
        public string NarizenyZbyvaCas { get { return Funkce.Cas_na_min.GetCas(NarizenyZbyva); } }
        public int? NarizenySumaZaRok { get; set; }
        public string NarizenySumaZaRokCas { get { return Funkce.Cas_na_min.GetCas(NarizenySumaZaRok); } }
        public int NarizenyPrevedenoRocni { get; set; }
        public string NarizenyPrevedenoRocniCas { get { return Funkce.Cas_na_min.GetCas(NarizenyPrevedenoRocni); } }
        public int DelkaLimitRok { get; set; }
        public string CasLimitRok { get { return Funkce.Cas_na_min.GetCas(DelkaLimitRok); } }


        public int DelkaLimitNeplacenychCelkemRok { get; set; }
        public string CasLimitNeplacenychCelkemRok { get { return Funkce.Cas_na_min.GetCas(DelkaLimitNeplacenychCelkemRok); } }
        public int DelkaZbytekLimituRok { get; set; }
        public string CasZbytekLimituRok { get { return Funkce.Cas_na_min.GetCas(DelkaZbytekLimituRok); } }

        public int? DelkaLimitNeplacenych { get; set; }
        public string CasLimitNeplacenych { get { return Funkce.Cas_na_min.GetCas(DelkaLimitNeplacenych); } }

        public int? DelkaZbytekLimitNeplacenych { get; set; }
        public string CasZbytekLimitNeplacenych { get { return Funkce.Cas_na_min.GetCas(DelkaZbytekLimitNeplacenych); } }


        public int? DelkaSumaZaRok { get; set; }
        public string CasSumaZaRok { get { return Funkce.Cas_na_min.GetCas(DelkaSumaZaRok); } }
        public int? DelkaPresUvazek { get; set; }
        public string CasPresUvazek { get { return Funkce.Cas_na_min.GetCas(DelkaPresUvazek); } }

        public int? DelkaRozdil { get; set; }
        public string CasRozdil { get { return Funkce.Cas_na_min.GetCas(DelkaRozdil); } }

        public bool RucneVybranoKProplaceni { get; set; }

        public bool NabizetVseKProplaceni { get; internal set; }

        /// <summary>
        /// Set only inside the assembly; null until assigned.
        /// </summary>
        public SaldoKDatuD4 SaldoKDatu { get; internal set; }

        public int DelkaPrevedenoRocni { get; set; }
        public string CasPrevedenoRocni { get { return Funkce.Cas_na_min.GetCas(DelkaPrevedenoRocni); } }

    }

    /// <summary>
    /// Balance of daily differences for a D4 attendance period, computed once in the constructor.
    /// </summary>
    public class SaldoKDatuD4
    {
        public SaldoKDatuD4(D4.IDochazkaD4 d4, PrtlPrescasySumaD4Res prescasy_sumy)
        {
            // Datum starts at the period end, and CisloDne reads it, so the current-period check
            // below tests the day number of DatDo.
            Datum = d4.DatDo;
            PrevodDostupny = PrevodPrescasuDostupnostEnum.Nespecifikovano;

            // Part-time work processed weekly, or a processing mode left at its default, ends
            // here: transfer is never offered and the balance is zero.
            if (d4.Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne((AlriDor.Dochazka.D4.DochazkaD4)d4) || d4.PrescasySetting.ZpusobZpracPrescasu == default(ZpusobZpracPrescasu))
            {
                // v takovem pripade nema uzivatel vubec nabizet
                PrevodDostupny = PrevodPrescasuDostupnostEnum.TrvaleNedostupny;
                AktRozdilDostupny = true;
                SaldoTS = new TimeSpan(0);
            }
            else
            {
                // BezPrescasu still gets a balance computed below but blocks transfer.
                if (d4.PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.BezPrescasu)
                {
                    // v tomto pripade nabidneme aktualni rozdil, ale nejde prevadet
                    PrevodDostupny = PrevodPrescasuDostupnostEnum.TrvaleNedostupny;
                }
                // A current period that began before today is balanced up to yesterday. Example: a
                // period from day 1 to day 30 with today on day 15 gives Datum on day 14, provided
                // DatDo's day number is above 1.
                if (d4.DatOd < DateTime.Now.Date && d4.DatDo >= DateTime.Now.Date && this.CisloDne > 1)
                {
                    Datum = DateTime.Now.Date.AddDays(-1);

                    AktRozdilDostupny = true;
                }
                else
                {
                    // A period wholly in the past is balanced through DatDo.
                    if (d4.DatDo < DateTime.Now.Date)
                    {
                        AktRozdilDostupny = true;
                    }
                    else
                    {
                        // A future period gets no balance, and transfer is blocked.
                        if (d4.DatOd > DateTime.Now.Date)
                        {
                            AktRozdilDostupny = false;
                            PrevodDostupny = PrevodPrescasuDostupnostEnum.TrvaleNedostupny;

                        }
                        else 
                        {
                            // Remaining cases, e.g. a period starting today, get no balance,
                            // though transfer may still be offered below.
                            AktRozdilDostupny = false;

                        }

                    }

                }
                if (AktRozdilDostupny)
                {
                    // Each day's RozdilTS from DatOd to Datum is summed in minutes and truncated
                    // to whole minutes; e.g. 30, -10 and 45.5 give 65.
                    SaldoTS = TimeSpan.FromMinutes((int)d4.DataPoDnech.Dny.Where(aa => aa.Den <= Datum && aa.Den >= d4.DatOd).Sum(aa => aa.RozdilTS.TotalMinutes));
                    // Ordered overtime on the same days is taken off, so only the rest of the
                    // difference counts.
                    SaldoTS -= TimeSpan.FromMinutes((int)d4.DataPoDnech.Dny.Where(aa => aa.Den <= Datum && aa.Den >= d4.DatOd && aa.NarizenyPrescasTS.HasValue).Sum(aa => aa.NarizenyPrescasTS.Value.TotalMinutes));
                }

                if (PrevodDostupny != PrevodPrescasuDostupnostEnum.TrvaleNedostupny)
                {
                    // Transfer becomes available only once the monthly processing has a timestamp,
                    // and then minutes already transferred are added back to the balance. Without
                    // a timestamp, transfer is marked temporarily unavailable.
                    if (d4.DchZpracovaniMinMes.ZprDatumCas.HasValue)
                    {
                        SaldoTS += TimeSpan.FromMinutes(prescasy_sumy.DelkaPrevedeno);
                        PrevodDostupny = PrevodPrescasuDostupnostEnum.Dostupny;
                    }
                    else
                    {
                        PrevodDostupny = PrevodPrescasuDostupnostEnum.DocasneNedostupny;
                    }
                }
            }
        }
        public DateTime Datum { get; internal set; }
        /// <summary>
        /// Day of the month of Datum.
        /// </summary>
        public int CisloDne { get { return Datum.Day; } }
        public TimeSpan SaldoTS { get; set; }
        public string CasSaldo
        {
            // Fractional minutes are truncated toward zero before formatting.
            get { return Funkce.Cas_na_min.GetCas((int)SaldoTS.TotalMinutes); }
        }
        public PrevodPrescasuDostupnostEnum PrevodDostupny { get; set; }
        public bool AktRozdilDostupny { get; set; }
    }

    public static class List_Dch_SumaceD4Extensions
    {
        /// <summary>
        /// Takes val hours from items whose PracStr equals str, or from all items when str is null
        /// or empty, in list order. Hodiny and Doba are lowered in place, and Dny is rescaled to
        /// keep hours per day. Example: items of 8 h/2 days and 6 h/1 day with val 10: the first
        /// drops to 0, the second to 4 h and about 0.667 days, zbytek 0. Returns the same list when
        /// val is 0, otherwise a new list without zero-hour items.
        /// </summary>
        public static List<Dch_SumaceD4> Subtract(this List<Dch_SumaceD4> list, string str, decimal val, out decimal zbytek)
        {
            zbytek = 0;
            if (val == 0)
            {
                return list;
            }

            var sumWork = list.FindAll(aa => !string.IsNullOrEmpty(str) ? aa.PracStr == str : true);
            decimal zbytekTmp = val;
            foreach (var item in sumWork)
            {
                decimal hourPerDays = 0;

                // Hours per day are taken before the change. They stay 0 when Hodiny is 0 or Dny
                // is null or 0, and then Dny is left as it is.
                if (item.Hodiny != 0 && item.Dny != null && item.Dny != 0)
                {
                    hourPerDays = (decimal)item.Hodiny / (decimal)item.Dny;
                }

                // Item fully used up: Hodiny and Doba become zero, while Dny is not changed.
                if (item.Hodiny <= zbytekTmp)
                {
                    zbytekTmp -= (decimal)item.Hodiny;
                    item.Hodiny = 0;
                    item.Doba = TimeSpan.FromHours((double)item.Hodiny);
                }
                else
                {
                    // Item only partly used: the rest of val comes off this item, and the loop
                    // ends.
                    item.Hodiny = item.Hodiny - zbytekTmp;
                    item.Doba = TimeSpan.FromHours((double)item.Hodiny);

                    if (hourPerDays > 0)
                    {
                        item.Dny = item.Hodiny / hourPerDays;
                    }

                    zbytekTmp = 0;
                }
                if (zbytekTmp == 0)
                {
                    break;
                }
            }
            // Hours that could not be taken because the matching items ran out are returned in
            // zbytek.
            zbytek = zbytekTmp;
            list = list.Where(aa => aa.Hodiny != 0).ToList();
            return list;
        }
    }

    public static class List_PrtlPrescasyD4ResExtensions
    {

        /// <summary>
        /// Shorter forms without the remainder; an empty str and a null datum mean no filter.
        /// </summary>
        public static List<PrtlPrescasyD4Res> Subtract(this List<PrtlPrescasyD4Res> list, int val)
        {
            int zbytek = 0;
            return Subtract(list, string.Empty, null, val, out zbytek);
        }
        public static List<PrtlPrescasyD4Res> Subtract(this List<PrtlPrescasyD4Res> list, string str, int val)
        {
            int zbytek = 0;
            return Subtract(list, str, null, val, out zbytek);
        }
        public static List<PrtlPrescasyD4Res> Subtract(this List<PrtlPrescasyD4Res> list, string str, DateTime? datum, int val)
        {
            int zbytek = 0;
            return Subtract(list, str, datum, val, out zbytek);
        }
        /// <summary>
        /// Subtracts each ordered record's Delka from the whole list in turn. Items change in
        /// place, so the lists returned by the inner calls are ignored and zero items are removed
        /// here. Example: list 60, 90 with ordered 70 gives 0 and 80, then returns [80].
        /// </summary>
        public static List<PrtlPrescasyD4Res> Subtract(this List<PrtlPrescasyD4Res> list, List<PrtlPrescasyD4Res> narizeny)
        {
            narizeny.ForEach(aa => Subtract(list, aa.Delka));
            return list.Where(aa => aa.Delka != 0).ToList();
        }
        /// <summary>
        /// Takes val minutes from the items that match the optional work string and date, in list
        /// order, lowering Delka in place; the leftover goes to zbytek.
        /// </summary>
        public static List<PrtlPrescasyD4Res> Subtract(this List<PrtlPrescasyD4Res> list, string str, DateTime? datum, int val, out int zbytek)
        {
            zbytek = 0;
            if (val == 0)
            {
                return list;
            }
            // With a total length of zero or less, the list is returned unchanged and zbytek stays
            // 0, not val.
            if (list.Sum(aa => aa.Delka) <= 0)
            {
                return list;
            }

            string where = string.Empty;
            string strWhere = string.Empty;
            if (!string.IsNullOrEmpty(str))
            {
                // The work string is bound as parameter @0 of the System.Linq.Dynamic.Core
                // expression.
                strWhere = "PracStr == @0";
            }
            // The date filter compares the yyyy-MM-dd text of Datum, so the time of day is
            // ignored.
            string datWhere = datum.HasValue ? "Datum.ToString(\"yyyy-MM-dd\")==\"" + datum.Value.ToString("yyyy-MM-dd") + "\"" : "";
            if (!string.IsNullOrEmpty(strWhere) || !string.IsNullOrEmpty(datWhere))
            {
                if (!string.IsNullOrEmpty(strWhere) && !string.IsNullOrEmpty(datWhere))
                {
                    where = strWhere + " && " + datWhere;
                }
                else
                {
                    where = strWhere + datWhere;
                }
            }
            else
            {
                where = "1==1";
            }
            // The query yields the list's own objects, so the changes to Delka below show in list.
            var qq = list.AsQueryable().Where(where, str);
            int zbytekTmp = val;
            // Example: lengths 120 and 60 with val 150: the first goes to 0, the second to 30, and
            // only the 30-minute item is returned.
            foreach (var item in qq)
            {
                if (item.Delka <= zbytekTmp)
                {
                    zbytekTmp -= item.Delka;
                    item.Delka = 0;
                }
                else
                {
                    item.Delka -= zbytekTmp;
                    zbytekTmp = 0;
                }
                if (zbytekTmp == 0)
                {
                    break;
                }
            }
            zbytek = zbytekTmp;
            // Returns a new list without zero-length items; the list passed in still holds them.
            list = list.Where(aa => aa.Delka != 0).ToList();
            return list;
        }

        /// <summary>
        /// Like Subtract, but lowers DelkaKProplaceni, keeps zero items and returns the same list.
        /// Delka is untouched, so DelkaZbyva grows by what was taken.
        /// </summary>
        public static List<PrtlPrescasyD4Res> SubtractProplac(this List<PrtlPrescasyD4Res> list, string str, int val, out int zbytek)
        {
            zbytek = 0;
            if (val == 0)
            {
                return list;
            }
            var qq = list.FindAll(aa => !string.IsNullOrEmpty(str) ? aa.PracStr == str : true);
            int zbytekTmp = val;
            foreach (var item in qq)
            {
                if (item.DelkaKProplaceni <= zbytekTmp)
                {
                    zbytekTmp -= item.DelkaKProplaceni;
                    item.DelkaKProplaceni = 0;
                }
                else
                {
                    item.DelkaKProplaceni -= zbytekTmp;
                    zbytekTmp = 0;
                }
                if (zbytekTmp == 0)
                {
                    break;
                }
            }
            zbytek = zbytekTmp;
            return list;
        }

    }
}
