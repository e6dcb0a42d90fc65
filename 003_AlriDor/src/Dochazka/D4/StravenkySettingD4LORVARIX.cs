/*
 * Works out the daily meal allowance as a count and a price, choosing the rules by the company
 * flags on Dochazka. The constructor loads the departure reasons and, for one flag, the rate list
 * from parameters. Vypocet first applies eligibility gates for the Holding, Facility and Industry
 * flags, then hands the day to _vypocet, which applies each flag's hours thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Meal allowance rules for the LORVARIX companies. Employment type, departure reason, tenure
    /// and probation are checked before any hours threshold is applied.
    /// </summary>
    public class StravenkySettingD4LORVARIX : StravenkySettingD4
    {
        /// <summary>
        /// Departure reasons that still allow the allowance when employment ends inside the
        /// processed period; loaded by the constructor from a comma-separated parameter.
        /// </summary>
        public List<string> DuvodyPovolujiciStravne = new List<string>(); //viz #935
        /// <summary>
        /// Filled only for Facility, Industry and Dalletor. Facility and Industry need exactly 2
        /// rates and Dalletor needs 1, otherwise the calculation throws.
        /// </summary>
        public List<decimal> SazbyStravneho = new List<decimal>(); //plati pouze pro Facility, Industry a Dalletor

        /// <summary>
        /// The rate branches are checked in Facility, Industry, Dalletor order; if no flag matches,
        /// SazbyStravneho stays empty and is never read.
        /// </summary>
        public StravenkySettingD4LORVARIX(IDochazkaD4 doch, SazbyStravnehoDochazkaD4 stravne_mimo_smenu) : base(doch, stravne_mimo_smenu)
        {
            //#935
            DuvodyPovolujiciStravne = Parametry.ParametrCti("Dův.výstupu-stravné").SplitToList<string>(',');

            if (Dochazka.IsLORVARIX_FACILITY)
            {
                SazbyStravneho = Parametry.ParametrCti<string>("SazbyStravFacility").SplitToList<decimal>(',');
            }
            else if (Dochazka.IsLORVARIX_INDUSTRY)
            {
                SazbyStravneho = Parametry.ParametrCti<string>("SazbyStravIndustry").SplitToList<decimal>(',');
            }
            else if (Dochazka.IsLORVARIX_DALLETOR)
            {
                SazbyStravneho = Parametry.ParametrCti<string>("SazbyStravDalletor").SplitToList<decimal>(',');
            }

        }


        /// <summary>
        /// Returns (count, price), with (0, null) meaning no allowance. The Dalletor flag skips
        /// every eligibility gate and goes straight to the hours rules.
        /// </summary>
        public override (int, decimal?) Vypocet(DenD4 den)
        {
            if (Kod == null)
                return (0, null);

            if (Dochazka.IsLORVARIX_HOLDING || Dochazka.IsLORVARIX_FACILITY || Dochazka.IsLORVARIX_INDUSTRY)
            {
                // Only employment types "1", "4" and "7" qualify; any other code, including null,
                // gives no allowance.
                if (!(new string[] { "1", "4", "7" }).Contains(Dochazka.Zamestnanec.PracPom.DruhPom))//"Kmenový zaměstnance / Stážista / Učeň"
                    return (0, null);

                // Applies only when the end date falls between Obdobi and its last day. A missing
                // reason, or one not in DuvodyPovolujiciStravne, then blocks the allowance for
                // every day of the period.
                if (Dochazka.Zamestnanec.PracPom.Datum_ukonc >= Dochazka.Obdobi && Dochazka.Zamestnanec.PracPom.Datum_ukonc <= Dochazka.Obdobi.PosledniDen())
                    if (string.IsNullOrEmpty(Dochazka.Zamestnanec.PracPom.DuvodUkonceni) || !DuvodyPovolujiciStravne.Contains(Dochazka.Zamestnanec.PracPom.DuvodUkonceni))
                        return (0, null);

                //LORVARIX Holding a Facility - stravné náleží pouze zaměstnanci, který pracoval déle než 6 měsíců, viz #871
                if (Dochazka.IsLORVARIX_HOLDING || Dochazka.IsLORVARIX_FACILITY)
                {
                    // Needs both dates. Example: start 15 Jan, end 15 Jul; 15 Jan plus six months
                    // is 15 Jul, which is >= the end date, so no allowance.
                    if (Dochazka.Zamestnanec.PracPom.Datum_nastupu != null && Dochazka.Zamestnanec.PracPom.Datum_ukonc != null && Dochazka.Zamestnanec.PracPom.Datum_nastupu.Value.AddMonths(6) >= Dochazka.Zamestnanec.PracPom.Datum_ukonc.Value)
                        return (0, null);
                }

                if (Dochazka.IsLORVARIX_FACILITY)
                {
                    if (Dochazka.Zamestnanec.PracPom.ZkDoba != null)
                    {
                        // Days up to and including the probation date get nothing.
                        if (Dochazka.Zamestnanec.PracPom.ZkDoba >= den.Den)
                            return (0, null);
                    }
                }
            }

            (int posun, decimal? cena) = _vypocet(den);

            // A zero count always leaves the price null, even if a branch computed one.
            if (posun == 0)
                 return (0, null);

            return (posun, cena);
         }

        private (int, decimal?) _vypocet(DenD4 den)
        {
            // No hours counted for meals, or no entitlement (NarokNaStrav), ends the calculation
            // before any company branch runs.
            if(den.OdpracProStravTS == TimeSpan.Zero || !NarokNaStrav)
                return (0, null);

            if (Dochazka.IsLORVARIX_HOLDING)
            {
                (int posun, _) = base.Vypocet(den);

                // The count comes from the base rules and the price is count times CenaStravneho.
                // Example: 2 × 100 gives (2, 200). A zero count or a non-positive price falls
                // through to (0, null).
                if (posun > 0 && Dochazka.Zamestnanec.ParametryDochazky.CenaStravneho > 0)
                return (posun, (posun * Dochazka.Zamestnanec.ParametryDochazky.CenaStravneho));
            }

            else if (Dochazka.IsLORVARIX_FACILITY)
            {
                if (SazbyStravneho.Count != 2)
                    throw new Exception("Chybný počet sazeb stravného pro podnik Facility. Očekávány 2 sazby oddělené čárkou.");

                // Both bounds are inclusive. Exactly 12 h gives one meal at the first rate.
                if (den.OdpracProStravTS >= TimeSpan.FromHours(6) && den.OdpracProStravTS <= TimeSpan.FromHours(12))
                {
                    return (1, SazbyStravneho[0]);
                }
                else if (den.OdpracProStravTS > TimeSpan.FromHours(12))
                {
                    // One meal per started 6 hours. Example: 13 h gives ceiling(2.17) = 3 meals at
                    // the second rate. Just over 12 h already gives 3.
                    int posun = (int)Math.Ceiling(den.OdpracProStravTS.TotalHours / 6);
                    decimal cena = posun * SazbyStravneho[1];

                    return (posun, cena);
                }
            }

            else if (Dochazka.IsLORVARIX_INDUSTRY)
            {
                if (SazbyStravneho.Count != 2)
                    throw new Exception("Chybný počet sazeb stravného pro podnik Industry. Očekávány 2 sazby oddělené čárkou.");

                // 4.5 to 12 h gives one meal at the first rate. Over 12 h still gives one meal, at
                // the second rate.
                if (den.OdpracProStravTS >= TimeSpan.FromHours(4.5) && den.OdpracProStravTS <= TimeSpan.FromHours(12))
                {
                    return (1, SazbyStravneho[0]);
                }
                else if (den.OdpracProStravTS > TimeSpan.FromHours(12))
                {
                    return (1, SazbyStravneho[1]);
                }
            }

            else if (Dochazka.IsLORVARIX_DALLETOR)
            {
                if (SazbyStravneho.Count != 1)
                    throw new Exception("Chybný počet sazeb stravného pro podnik Dalletor. Očekávána 1 sazba.");

                // Any day of 4 h or more earns one meal at the single rate.
                if (den.OdpracProStravTS >= TimeSpan.FromHours(4))
                {
                    return (1, SazbyStravneho[0]);
                }
            }

            // Reached below every threshold, when no flag matches, or from the Holding branch with
            // a zero count or price.
            return (0, null);
        }
    }
}
