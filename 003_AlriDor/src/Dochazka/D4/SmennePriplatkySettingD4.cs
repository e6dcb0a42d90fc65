/*
 * Holds the afternoon and night shift allowance settings: when the morning, afternoon and night
 * periods start, whether each allowance applies, the worked time after which it is due, and the
 * allowance codes.
 */
using System;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Datová struktura pro uložení kódů a režimů příplatků pro noční směny a směny odpolední
    /// </summary>
    public class SmennePriplatkySettingD4
    {
        public TimeSpan RanniOd { get; set; }

        public bool OdpoledniNarok { get; set; }

        public TimeSpan OdpoledniOd { get; set; }

        public bool NocniNarok { get; set; }

        public TimeSpan NocniOd { get; set; }

        public TimeSpan OdpoledniNarokPoOdprac { get; set; }

        public TimeSpan NocniNarokPoOdprac { get; set; }

        public int? KodPriplatkuOdpoledni { get; set; }

        public int? KodPriplatkuNocni { get; set; }

        /// <summary>
        /// The constructor sets every time and flag value but leaves both allowance codes null, so
        /// they must be assigned afterwards.
        /// </summary>
        public SmennePriplatkySettingD4(TimeSpan ranni_od, bool odpoledni, TimeSpan odpol_od, bool nocni, TimeSpan nocni_od, TimeSpan odpol_po_odprac, TimeSpan nocni_po_odprac)
        {
            OdpoledniNarok = odpoledni;
            NocniNarok = nocni;
            RanniOd = ranni_od;
            OdpoledniOd = odpol_od;
            NocniOd = nocni_od;
            OdpoledniNarokPoOdprac = odpol_po_odprac;
            NocniNarokPoOdprac = nocni_po_odprac;
        }
    }
}
