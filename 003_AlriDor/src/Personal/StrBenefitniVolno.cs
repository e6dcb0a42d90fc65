/*
 * Plain data holder with settable properties for codes, a unit from BenefitniVolno.Jednotky,
 * decimal amounts, flag strings, a date and two identifying numbers, plus one read-only sum
 * recomputed on each read.
 */
using System;
using System.Web;

namespace AlriDor.Personal
{
    public class StrBenefitniVolno
    {
        public short Kod { get; set; }
        public string Nazev { get; set; }
        public short? KodCerpani { get; set; }
        public short? KodProplaceni { get; set; }
        public BenefitniVolno.Jednotky Jednotka { get; set; }
        public decimal? NarokZakladni { get; set; }
        public decimal NarokAktualni { get; set; }
        public decimal ZustatekMin { get; set; }
        public decimal Cerpano { get; set; }
        public decimal? CerpanoAktOdbobi { get; set; }
        /// <summary>
        /// Treats a null CerpanoAktOdbobi as zero. For example, Cerpano 3.5 with CerpanoAktOdbobi
        /// null gives 3.5, and with 1.5 it gives 5.0.
        /// </summary>
        public decimal CerpanoCelkem { get { return Cerpano + (CerpanoAktOdbobi ?? 0); } }
        public decimal? Zustatek { get; set; }
        public string PriznakNaroku { get; set; }
        public string PriznakProplaceni { get; set; }
        public string PriznakPrevodu { get; set; }
        public string PriznakKontroly { get; set; }
        public DateTime Datum { get; set; }
        public decimal Pozadavky_Zustatek { get; set; }
        public decimal Pozadavky_Schvaleno { get; set; }
        public decimal Pozadavky_Zazadano { get; set; }

        public decimal OsCislo { get; set; }
        public short CisloPom { get; set; }
    }
}
