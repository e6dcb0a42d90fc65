using System;
using System.Web;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// udaje o svatecnich smenach primo v tabulce prtl_svatky
    /// </summary>
    [Serializable()]
    public class PrtlSvatkySumaD4Res
    {
        /// <summary>
        /// delka svatecni smeny [min] zaevidovana v  kalednri v obdobi
        /// </summary>
        public int Delka { get; set; }
        /// <summary>
        /// delka svatecni smeny [min] ve formatu h,mm zaevidovana v  kalednri v obdobi
        /// </summary>
        public string Cas { get { return Funkce.Cas_na_min.GetCas(Delka); } }
        /// <summary>
        /// delka svatecni smeny, ktere se zamestnanec rozhodl proplatit [min]
        /// </summary>
        public int DelkaKProplaceni { get; set; }
        /// <summary>
        /// delka svatecni smeny, ktere se zamestnanec rozhodl proplatit [min] ve formatu h:mm
        /// </summary>
        public string CasKProplaceni { get { return Funkce.Cas_na_min.GetCas(DelkaKProplaceni); } }
        /// <summary>
        /// delka svatecni smeny, ktere je výplatní zpráva M převedena dle zaškrtnutí uživatelem
        /// </summary>
        public int DelkaPrevedeno { get; set; }
        /// <summary>
        /// delka svatecni smeny  ve formatu h:mm, ktere je výplatní zpráva M převedena dle zaškrtnutí uživatelem
        /// </summary>
        public string CasPrevedeno { get { return Funkce.Cas_na_min.GetCas(DelkaPrevedeno); } }
        /// <summary>
        /// delka svatecni smeny [min], ktere nebyla vybrána k proplacení
        /// </summary>
        public int DelkaZbyva { get { return this.Delka - this.DelkaKProplaceni; } }
        /// <summary>
        /// delka svatecni smeny  ve formatu h:mm,   ktere nebyla vybrána k proplacení
        /// </summary>
        public string CasZbyva { get { return Funkce.Cas_na_min.GetCas(DelkaZbyva); } }
    }
}
